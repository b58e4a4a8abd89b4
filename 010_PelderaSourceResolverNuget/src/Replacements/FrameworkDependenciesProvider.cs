/*
 * Builds a map from assembly name to assembly version for the framework assemblies of a .NET
 * platform. The map is read from FileList XML taken either from embedded resources found through
 * NamespaceProvider or from the FrameworkList.xml files in the installed SDK packs folder. Both
 * sources go through PopulateDependencies, which parses each file's File elements and keeps the
 * highest version seen for each name. Any exception during the lookup discards everything gathered
 * and returns an empty map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Extensions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.EmbeddedResources;
using Peldera.SourceResolver.Nuget.Services;
using NuGet.Versioning;
using File = System.IO.File;

namespace Peldera.SourceResolver.Nuget.Replacements
{
    public sealed class FrameworkDependenciesProvider : IFrameworkDependenciesProvider
    {
        private readonly IDotNetInfoService _dotNetInfoService;
        private readonly IExtendedLogger _logger;
        private readonly System.IO.Abstractions.IFileSystem _fileSystem;
        /// <summary>
        /// This type is passed to the resource-name and resource-stream helpers. NamespaceProvider
        /// below has a private constructor and appears here only through typeof.
        /// </summary>
        private readonly Type _namespaceProvider;

        public FrameworkDependenciesProvider(IDotNetInfoService dotNetInfoService, IExtendedLogger logger, System.IO.Abstractions.IFileSystem fileSystem)
        {
            _dotNetInfoService = dotNetInfoService;
            _logger = logger;
            _fileSystem = fileSystem;
            _namespaceProvider = typeof(NamespaceProvider);
        }

        /// <summary>
        /// The platform argument only affects the resources route. The packs route instead uses the
        /// version reported by the dotnet info service.
        /// </summary>
        public async Task<IDictionary<string, string>> GetFrameworkDependencies(TargetFramework.DotNetPlatform dotNetPlatform, bool useResources = true)
        {
            var result = new Dictionary<string, string>();
            try
            {
                if (useResources)
                {
                    await GetFrameworkDependenciesFromResources(result, dotNetPlatform);
                }
                else
                {
                    await GetFrameworkDependenciesFromPacks(result);
                }
            }
            catch (Exception exception)
            {
                _logger.Warning("Something went wrong while looking for framework dependencies. Replacements will not be made.", exception);
                // The map is replaced instead of returned, so a partially filled map from before
                // the exception never reaches the caller.
                result = new Dictionary<string, string>();
            }

            return result;
        }

        private async Task GetFrameworkDependenciesFromResources(Dictionary<string, string> result, TargetFramework.DotNetPlatform dotNetPlatform)
        {
            // Platforms without a mapping give an empty folder name, which leaves the map empty.
            var resourcesFolder = GetResourceFolder(dotNetPlatform);
            if (resourcesFolder.IsNullOrEmpty())
            {
                return;
            }

            // For example, Net60 becomes "Resources.net6". PopulateDependencies keeps only the
            // resource names that contain this text.
            resourcesFolder = $"Resources.{resourcesFolder}";
            var resourceNames = _namespaceProvider.GetResourceNames();
            await PopulateDependencies(result, resourcesFolder, resourceNames, true);
        }

        private async Task GetFrameworkDependenciesFromPacks(Dictionary<string, string> result)
        {
            string dotNetVersion = await _dotNetInfoService.GetDotNetVersion();
            var directory = await _dotNetInfoService.GetDotNetPacksFolder();
            var resourceNames = new List<string>();

            // Each subdirectory of the packs folder is treated as one pack whose own
            // subdirectories are named by version.
            foreach (var refDirectoryPath in _fileSystem.Directory.GetDirectories(directory))
            {
                string[] versionsDirectories = _fileSystem.Directory.GetDirectories(refDirectoryPath);

                string frameworkListXmlPath = GetFrameworkListXmlPath(versionsDirectories, refDirectoryPath, dotNetVersion);
                if (!frameworkListXmlPath.IsNullOrEmpty())
                {
                    resourceNames = resourceNames.Concat(new[] { frameworkListXmlPath }).ToList();
                }
            }

            // The packs folder is passed as the filter text. Every candidate path was built from a
            // directory listed under it, so each one passes the Contains check.
            await PopulateDependencies(result, directory, resourceNames, false);
        }

        /// <summary>
        /// Both .NET Core 3.x targets share "net3", and both .NET Standard targets share
        /// "netstandard".
        /// </summary>
        private static string GetResourceFolder(TargetFramework.DotNetPlatform dotNetPlatform)
            => (dotNetPlatform switch
            {
                TargetFramework.DotNetPlatform.Net50 => "net5",
                TargetFramework.DotNetPlatform.Net60 => "net6",
                TargetFramework.DotNetPlatform.Net70 => "net7",
                TargetFramework.DotNetPlatform.NetCoreApp30 => "net3",
                TargetFramework.DotNetPlatform.NetCoreApp31 => "net3",
                TargetFramework.DotNetPlatform.NetStandard20 => "netstandard",
                TargetFramework.DotNetPlatform.NetStandard21 => "netstandard",
                _ => string.Empty
            }).ToLower();

        /// <summary>
        /// The result has the form &lt;pack&gt;/&lt;version&gt;/data/FrameworkList.xml. It is null
        /// when no version directory qualifies.
        /// </summary>
        private string GetFrameworkListXmlPath(IEnumerable<string> versionsDirectories, string refDirectoryPath, string dotNetVersion)
        {
            var versionDir = GetVersionDirectory(versionsDirectories, refDirectoryPath, dotNetVersion);

            if (versionDir.IsNullOrEmpty())
            {
                return null;
            }

            return _fileSystem.Path.Combine(versionDir, "data", "FrameworkList.xml");
        }

        private string GetVersionDirectory(IEnumerable<string> versionsDirectories, string refDirectoryPath, string dotNetVersion)
        {
            // The sequence is materialised once, so the checks below do not enumerate it more than
            // once.
            var versionDirectories = versionsDirectories as string[] ?? versionsDirectories.ToArray();
            if (!versionDirectories.Any())
            {
                return null;
            }

            if (!SemanticVersion.TryParse(dotNetVersion, out var targetSemanticVersion))
            {
                return null;
            }

            // A lone version directory is accepted as long as its major version equals the running
            // SDK's major version.
            if (versionDirectories.Count() == 1)
            {
                var version = _fileSystem.Path.GetFileName(versionDirectories.First());
                if (!SemanticVersion.TryParse(version, out var directorySemanticVersion))
                {
                    return null;
                }

                if (directorySemanticVersion.Major != targetSemanticVersion.Major)
                {
                    return null;
                }

                return _fileSystem.Path.Combine(refDirectoryPath, version);
            }

            var initialSemanticVersion = new SemanticVersion(0, 0, 0);
            var maxSemanticVersion = initialSemanticVersion;

            foreach (var versionPath in versionDirectories)
            {
                // In the multi-directory case, a single directory name that is not a semantic
                // version makes the whole pack return null.
                if (!SemanticVersion.TryParse(_fileSystem.Path.GetFileName(versionPath), out var version))
                {
                    return null;
                }

                // For example, with SDK 6.0.400 and directories 6.0.5, 6.0.12 and 7.0.1: 6.0.5
                // replaces 0.0.0 on patch, 6.0.12 replaces 6.0.5 on patch, and 7.0.1 is skipped on
                // major. The result is 6.0.12.
                maxSemanticVersion = GetPacksDotNetVersion(version, maxSemanticVersion, targetSemanticVersion);
            }

            // The maximum stays at 0.0.0 when no directory shares the SDK's major version, so that
            // case returns null.
            if (maxSemanticVersion.Equals(initialSemanticVersion))
            {
                return null;
            }

            // The directory name is rebuilt from the parsed version's string form rather than
            // reused from the original path.
            return _fileSystem.Path.Combine(refDirectoryPath, maxSemanticVersion.ToString());
        }

        /// <summary>
        /// Only candidates with the SDK's major version are considered, so just minor and then
        /// patch are compared. The starting 0.0.0 is never checked on major. When minor and patch
        /// are equal, the current candidate is returned.
        /// </summary>
        private static SemanticVersion GetPacksDotNetVersion(SemanticVersion currentSemanticVersion, SemanticVersion maxSemanticVersion, SemanticVersion dotNetSemanticVersion)
        {
            if (currentSemanticVersion.Major != dotNetSemanticVersion.Major)
            {
                return maxSemanticVersion;
            }

            if (currentSemanticVersion.Minor > maxSemanticVersion.Minor)
            {
                return currentSemanticVersion;
            }

            if (maxSemanticVersion.Minor > currentSemanticVersion.Minor)
            {
                return maxSemanticVersion;
            }

            if (currentSemanticVersion.Patch > maxSemanticVersion.Patch)
            {
                return currentSemanticVersion;
            }

            return maxSemanticVersion.Patch > currentSemanticVersion.Patch ? maxSemanticVersion : currentSemanticVersion;
        }

        /// <summary>
        /// Content that is missing or empty is skipped silently. XML that fails to parse throws up
        /// to GetFrameworkDependencies, which then returns an empty map.
        /// </summary>
        private async Task PopulateDependencies(Dictionary<string, string> result, string resourcesFolder, IEnumerable<string> resourceNames, bool useResources = true)
        {
            foreach (var resourceName in resourceNames)
            {
                if (resourceName.Contains(resourcesFolder))
                {
                    var resourceContent = useResources 
                        ? await GetResourceContent(resourceName) 
                        : await GetFileContent(resourceName);
                    if (!resourceContent.IsNullOrEmpty())
                    {
                        var resources = GetFileElements(resourceContent);
                        if (resources.IsNullOrEmpty())
                        {
                            _logger.Info($"No package references found in resource file {resourceName}.");
                            continue;
                        }

                        TryAddFrameworkDependencies(result, resources);
                    }
                }
            }
        }

        private async Task<string> GetResourceContent(string resourceName)
        {
            await using var resourceFile = _namespaceProvider.OpenResourceStream(resourceName);
            using var reader = new StreamReader(resourceFile);

            return await reader.ReadToEndAsync();
        }

        /// <summary>
        /// A missing FrameworkList.xml returns null, which PopulateDependencies treats as nothing
        /// to add.
        /// </summary>
        private async Task<string> GetFileContent(string resourceName)
        {
            if (!_fileSystem.File.Exists(resourceName))
            {
                return null;
            }
            await using var resourceFile = _fileSystem.File.OpenRead(resourceName);
            using var reader = new StreamReader(resourceFile);

            return await reader.ReadToEndAsync();
        }

        /// <summary>
        /// The root must be FileList. Any other root gives null, which the caller logs and skips.
        /// </summary>
        private static IEnumerable<XElement> GetFileElements(string fileContent)
            => XDocument.Parse(fileContent).Element("FileList")?.Elements("File");

        private void TryAddFrameworkDependencies(IDictionary<string, string> result, IEnumerable<XElement> references)
        {
            foreach (var reference in references)
            {
                var packageName = GetAttribute(reference, "AssemblyName");
                var packageVersion = GetAttribute(reference, "AssemblyVersion");

                if (!string.IsNullOrEmpty(packageName) && !string.IsNullOrEmpty(packageVersion)
                    && !result.TryAdd(packageName, packageVersion))
                {
                    Version.TryParse(result[packageName], out var resultVersion);
                    Version.TryParse(packageVersion, out var newVersion);

                    if (resultVersion < newVersion)
                    {
                        result[packageName] = packageVersion;
                    }
                    else
                    {
                        _logger.Debug($"Package already added, this one will be ignored. Package name {packageName}");
                    }
                }
            }
        }

        /// <summary>
        /// A missing attribute is logged and returned as empty, which causes
        /// TryAddFrameworkDependencies to skip the entry.
        /// </summary>
        private string GetAttribute(XElement reference, string attributeName)
        {
            var attribute = reference.Attribute(attributeName);
            if (attribute != null)
            {
                return attribute.Value;
            }

            _logger.Info($"Package reference does not have \"{attributeName}\" attribute.");

            return string.Empty;
        }
    }

    /// <summary>
    /// This type has no members and cannot be instantiated. It serves only as the typeof anchor for
    /// resource lookup.
    /// </summary>
    public sealed class NamespaceProvider
    {
        private NamespaceProvider() {}
    }
}
