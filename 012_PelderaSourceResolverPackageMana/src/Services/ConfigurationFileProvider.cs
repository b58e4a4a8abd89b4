/*
 * Finds a named configuration file inside the .cxsca.configurations folder under a base directory.
 * The injected file-system abstraction does both the path building and the existence check.
 */
using System.IO.Abstractions;

namespace Peldera.SourceResolver.PackageManagersDomain.Services
{
    /// <inheritdoc />
    public sealed class ConfigurationFileProvider : IConfigurationFileProvider
    {
        /// <summary>
        /// The constant name of the folder holding our configuration files.
        /// </summary>
        private const string ConfigurationFilesFolder = ".cxsca.configurations";
        private readonly IFileSystem _fileSystem;

        public ConfigurationFileProvider(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        /// <inheritdoc />
        public string GetConfigurationFilePath(string baseDirectory, string configurationFileName)
        {
            var path = GenerateExpectedFilePath(baseDirectory, configurationFileName);
            // Returns null instead of the path when the file is absent. For base "/repo" and name
            // "x.json", the candidate path on Linux is "/repo/.cxsca.configurations/x.json".
            return _fileSystem.File.Exists(path) ? path : null;
        }

        private string GenerateExpectedFilePath(string baseDirectory, string configurationFileName)
        {
            return _fileSystem.Path.Combine(baseDirectory, ConfigurationFilesFolder, configurationFileName);
        }
    }
}
