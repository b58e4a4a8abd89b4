/*
 * Finds the path of a named configuration file for a base directory.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Services
{
    public interface IConfigurationFileProvider
    {
        string GetConfigurationFilePath(string baseDirectory, string configurationFileName);
    }
}
