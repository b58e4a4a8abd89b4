/*
 * Disables unreachable package sources in the NuGet config at a path, which may be null.
 */
namespace Peldera.SourceResolver.Nuget.NugetSourceManagement;

public interface ISourceCleaner
{
    Task CleanNugetConfigSources(string? nugetConfigPath);
}
