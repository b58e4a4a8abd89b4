/*
 * Resolves a Maven project's dependency tree by running the Maven CLI in the working directory,
 * reading the text tree it writes to an output file, and passing the parsed rows to the supplied
 * IDependencyResolutionService together with a final status. When the scan arguments carry
 * proxies, it rewrites or creates settings.xml with those proxies before the run and puts back the
 * original content in a finally block, where the generated output file is also deleted. On a
 * non-zero exit it turns Maven's standard output into a typed exception for a bad POM, an
 * unreachable repository or a general install failure, records status and message on the service,
 * and rethrows. In cloud configuration, missing-artifact warnings go into a static map shared by
 * all instances, which is handed to the row parser; any row flagged PotentialPrivate makes the
 * status PrivateArtifactoryInaccessible.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.Maven.CommandExecutor;
using Peldera.SourceResolver.Maven.CommandGenerator;
using Peldera.SourceResolver.Maven.FileSystemProvider;
using Peldera.SourceResolver.Maven.Models;
using Peldera.SourceResolver.Maven.PrivateRepositoryChecker;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;
using ProxyType = Peldera.SourceResolver.Infrastructure.HttpRequests.ProxyType;

namespace Peldera.SourceResolver.Maven
{
    internal sealed class MavenService : IMavenService
    {
        private readonly IMavenFileSystemProvider _mavenFileSystemProvider;
        private readonly IMavenCommandGenerator _mavenCommandGenerator;
        private readonly IMavenCommandExecutor _mavenCommandExecutor;
        private readonly ISourceResolverConfiguration _configuration;
        /// <summary>
        /// Read once from the provider at construction, so every file read made by this instance
        /// uses the same scan cancellation token.
        /// </summary>
        private readonly CancellationToken _cancellationToken;
        private readonly IScanArguments _scanArguments;

        /// <summary>
        /// Static, so every instance shares it and it keeps growing across calls. Keys are
        /// "groupId:artifactId" and values are the version, or an empty string when the warning
        /// gave none. TryAdd keeps the first value stored for a key.
        /// </summary>
        private static readonly Dictionary<string, string> PotentialPrivatePackages = new Dictionary<string, string>();

        private readonly Regex _nonExistingDependency;
        private readonly Regex _failedDependencies;
        private readonly IFileSystem _fileSystem;

        private readonly IExtendedLogger _logger;
        /// <summary>
        /// Group 1 captures the repository id up to the first space and group 2 the URL inside the
        /// parentheses; both feed ExtractUnresolvedRepositories.
        /// </summary>
        private const string PrivateArtifactoryErrorRegex = "Could not transfer artifact [^\\(]*from/to ([^ ]*) \\((.*?)\\):";
        /// <summary>
        /// Used as a regex pattern in ParseDependencyTreeCommandError. It holds no metacharacters,
        /// so it matches this text literally anywhere in Maven's standard output.
        /// </summary>
        private const string BadPomFiles = "Non-parseable POM ";

        public MavenService(
            ICancellationTokenProvider cancellationTokenProvider,
            IMavenFileSystemProvider mavenFileSystemProvider,
            IScanArgumentsProvider scanArgumentsProvider,
            IMavenCommandGenerator mavenCommandGenerator,
            IMavenCommandExecutor mavenCommandExecutor,
            ISourceResolverConfiguration configuration,
            IFileSystem fileSystem,
            IExtendedLogger logger)
        {
            // Example: "[WARNING] The POM for org.example:lib:jar:1.0 is missing, no dependency
            // information available" gives GroupId org.example, ArtifactId lib and Version 1.0,
            // while the repeated middle group takes ":jar". A coordinate therefore needs at least
            // four colon-separated parts to match.
            _failedDependencies = new Regex(@"\[WARNING\].*\s(?<GroupId>[^(\s:]+):(?<ArtifactId>[^(\s:]+)(:[^(\s:]+)+:(?<Version>[^(\s:]+) is missing, no dependency information available");
            // Same coordinate shape but without a version capture: "… org.example:lib:jar:1.0
            // refers to a non-existing file" gives org.example and lib, and the repeated group
            // takes both ":jar" and ":1.0".
            _nonExistingDependency = new Regex(@"\[WARNING\].*\s(?<GroupId>[^(\s:]+):(?<ArtifactId>[^(\s:]+)(:[^(\s:]+)+ refers to a non-existing file");

            _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
            _scanArguments = scanArgumentsProvider.GetScanArguments();
            _mavenFileSystemProvider = mavenFileSystemProvider;
            _mavenCommandGenerator = mavenCommandGenerator;
            _mavenCommandExecutor = mavenCommandExecutor;
            _configuration = configuration;
            _fileSystem = fileSystem;
            _logger = logger;
        }

        /// <summary>
        /// Returns false only when Maven is not installed and true on success. Every other failure
        /// sets a status and message on dependencyResolutionService and is rethrown. The
        /// pathSettingsFile argument is replaced whenever proxies are configured.
        /// </summary>
        public async Task<bool> TryResolveDependencies(IDependencyResolutionService dependencyResolutionService, MavenResolveOptions options, string workingDirectory, string relativeFilePath, string pathSettingsFile)
        {
            if (!await _mavenCommandExecutor.IsMavenInstalled())
            {
                dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.MavenNotAvailable);
                return false;
            }

            // An empty value also stands for "no settings file existed", which tells
            // RestoreSettingsXmlFile to delete the written file instead of writing content back.
            string originalSettingsFileContent = string.Empty;
            bool hasProxies = _scanArguments.Proxies.Any();
            if (hasProxies)
            {
                // With proxies, an explicit config path wins; otherwise settings.xml in the
                // working directory is used. The caller's pathSettingsFile value is discarded in
                // both cases.
                pathSettingsFile = options.ConfigFileFullPath.IsNullOrEmpty()
                    ? _fileSystem.Path.Combine(workingDirectory, "settings.xml")
                    : options.ConfigFileFullPath;

                // The original text is captured before HandleProxies overwrites the file, because
                // the restore step rebuilds the file from this string alone.
                originalSettingsFileContent = _fileSystem.File.Exists(pathSettingsFile)
                    ? await _fileSystem.ReadFileAsync(pathSettingsFile, _logger, _cancellationToken)
                    : string.Empty;

                IEnumerable<Proxy> proxies = GetProxy(_scanArguments.Proxies);
                HandleProxies(pathSettingsFile, originalSettingsFileContent, proxies);
            }

            // When there is no Maven entry, the out value stays null and is passed to BuildArgs as
            // is.
            _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.MAVEN, out string? additionalScanArguments);

            string outputFilePath = _mavenFileSystemProvider.GetOutputFile(workingDirectory);
            // Both cleanups are built before the try so the finally can always run them. The
            // output file is removed even when it already existed before this call.
            Disposable disposeOutputFile = new Disposable(() =>
            {
                if (_fileSystem.File.Exists(outputFilePath))
                {
                    _fileSystem.DeleteFile(outputFilePath, _logger);
                }
            }, _logger);

            Disposable restoreSettings = new Disposable(() =>
            {
                if (hasProxies)
                {
                    RestoreSettingsXmlFile(pathSettingsFile, originalSettingsFileContent);
                }
            }, _logger);

            try
            {

                // A tree file already on disk skips the Maven run entirely. No exit code is
                // checked then, and no potential-private warnings are collected for that call.
                if (!_fileSystem.File.Exists(outputFilePath))
                {
                    string command =
                        _mavenCommandGenerator.BuildArgs(pathSettingsFile,
                            additionalScanArguments);

                    // Throws on a non-zero exit code, which lands in one of the catch blocks
                    // below.
                    CommandResult result = await InvokeCliForDependencyResolution(workingDirectory, command);

                    // Warnings are scanned only in cloud configuration, and only on output from a
                    // fresh run.
                    if (_configuration.IsCloud)
                    {
                        SetPotentialPrivate(result.Output);
                    }
                }
                else
                {
                    _logger.Info("Maven dependency tree already exists, skip mvn command for " + relativeFilePath);
                }

                // If Maven exits with 0 but writes no file, this read throws and the general catch
                // reports FailedToResolve.
                string dependencyTree = await _fileSystem.File.ReadAllTextAsync(outputFilePath, _cancellationToken);

                _logger.Debug($"Dependency tree: {dependencyTree}");

                // The shared map goes to the parser together with the tree text. The rows that
                // come back carry the PotentialPrivate flag that decides the status below.
                IReadOnlyCollection<MavenTextTreeRow> rows = MavenTextTreeRow.Parse(PotentialPrivatePackages, dependencyTree);

                TextTreeDependencyResolver<MavenTextTreeRow>.ResolveTreeDependencies(rows, dependencyResolutionService);

                // A single flagged row makes the whole result PrivateArtifactoryInaccessible, even
                // though the tree itself was resolved.
                DependencyResolverStatus status = rows.Any(c => c.PotentialPrivate) ? DependencyResolverStatus.PrivateArtifactoryInaccessible : DependencyResolverStatus.FullResults;

                dependencyResolutionService.SetDependencyResolverStatus(status);
            }
            catch (PackageManagerException e)
            {
                e.Log(_logger);
                dependencyResolutionService.SetDependencyResolverStatus(e.Status);
                dependencyResolutionService.SetMessage("Maven package manager failed - " + e.Message);
                throw;
            }
            catch (Exception e)
            {
                _logger.Warning("MavenDependencyResolver failed.", e);
                dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);


                dependencyResolutionService.SetMessage("MavenDependencyResolver failed - " + e.Message);
                throw;
            }
            finally
            {
                // The output file is deleted before settings.xml is restored.
                disposeOutputFile.Dispose();
                restoreSettings.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Lazy iterator: each enumeration creates new Proxy objects with fresh GUID ids. Protocol
        /// is the ProxyType member name in lower case, and Active is always the string "true".
        /// </summary>
        private static IEnumerable<Proxy> GetProxy(IDictionary<ProxyType, Infrastructure.HttpRequests.Proxy> scanArgumentsProxies)
        {
            foreach ((ProxyType proxyType, Infrastructure.HttpRequests.Proxy proxy) in scanArgumentsProxies)
            {
                yield return new Proxy()
                {
                    Id = Guid.NewGuid().ToString(),
                    Active = "true",
                    Protocol = proxyType.ToString().ToLowerInvariant(),
                    Host = proxy.Host,
                    Port = proxy.Port,
                    Username = proxy.User,
                    Password = proxy.Password
                };
            }
        }

        /// <summary>
        /// An empty original means there is nothing to merge into, so a new settings document
        /// holding only the proxies is written.
        /// </summary>
        private static void HandleProxies(string pathSettingsFile, string originalSettingsFileContent, IEnumerable<Proxy> xmlProxies)
        {
            Settings updatedSettings = originalSettingsFileContent.IsNullOrEmpty()
                ? CreateSettingsXml(xmlProxies)
                : AppendProxyToSettingsXml(originalSettingsFileContent, xmlProxies);

            WriteSettingsXmlFile(pathSettingsFile, updatedSettings);
        }

        /// <summary>
        /// If the text cannot be deserialized, for example because its root is not settings in the
        /// namespace that Settings declares, the catch replaces the whole document with a
        /// proxies-only one. The original text is still restored afterwards.
        /// </summary>
        private static Settings AppendProxyToSettingsXml(string originalFileSettingsContent, IEnumerable<Proxy> proxies)
        {
            Settings mavenSettingsXml;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                mavenSettingsXml = (Settings)serializer.Deserialize(new StringReader(originalFileSettingsContent))
                                   ?? CreateSettingsXml(proxies);

                // An existing file may lack a proxies element or any proxy entries, so both are
                // created. The scan proxies are then appended after any proxies the file already
                // had.
                mavenSettingsXml.Proxies ??= new Proxies();

                mavenSettingsXml.Proxies.Proxy ??= new List<Proxy>();

                foreach (Proxy proxy in proxies)
                {
                    mavenSettingsXml.Proxies.Proxy.Add(proxy);
                }
            }
            catch (Exception)
            {
                mavenSettingsXml = CreateSettingsXml(proxies);
            }

            return mavenSettingsXml;
        }

        /// <summary>
        /// All other Settings members stay null, and XmlSerializer omits null elements, so the
        /// written file holds just the proxies element under the settings root.
        /// </summary>
        private static Settings CreateSettingsXml(IEnumerable<Proxy> proxies)
        {
            Settings mavenSettingsXml = new Settings
            {
                Proxies = new Proxies { Proxy = new List<Proxy>() }
            };

            foreach (Proxy proxy in proxies)
            {
                mavenSettingsXml.Proxies.Proxy.Add(proxy);
            }

            return mavenSettingsXml;
        }


        /// <summary>
        /// StreamWriter creates or overwrites the file through System.IO directly, not through the
        /// injected IFileSystem that RestoreSettingsXmlFile uses.
        /// </summary>
        private static void WriteSettingsXmlFile(string pathSettingsFile, Settings mavenSettingsXml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Settings));
            StreamWriter streamWriter = new StreamWriter(pathSettingsFile);
            serializer.Serialize(streamWriter, mavenSettingsXml);
            streamWriter.Close();
        }

        /// <summary>
        /// An empty original deletes the file, whether the file was missing or existed but was
        /// empty. Otherwise the saved text is written back verbatim.
        /// </summary>
        private void RestoreSettingsXmlFile(string pathSettingsFile, string originalFileSettingsContent)
        {
            if (string.IsNullOrEmpty(originalFileSettingsContent))
            {
                _fileSystem.DeleteFile(pathSettingsFile, _logger);
            }
            else
            {
                _fileSystem.WriteFile(pathSettingsFile, originalFileSettingsContent);
            }
        }

        /// <summary>
        /// Exit code 0 is the only success. The Output of the returned result is the text that
        /// SetPotentialPrivate scans.
        /// </summary>
        private async Task<CommandResult> InvokeCliForDependencyResolution(string workingDirectory, string command)
        {
            CommandResult result = await _mavenCommandExecutor.InvokeCliService(
                workingDirectory,
                command,
                null);

            if (result.ExitCode == 0)
            {
                return result;
            }

            _logger.Debug($"Maven dependency resolution step has failed with exit code {result.ExitCode}");

            // The parser builds the exception but does not throw it. Throwing it here sends it to
            // the PackageManagerException catch or the general catch in TryResolveDependencies,
            // depending on its type.
            throw ParseDependencyTreeCommandError(command, result.Output, result.Error);
        }


        /// <summary>
        /// Only adds to the shared static map, and entries from earlier calls stay. Missing-POM
        /// warnings are read first, so a coordinate that appears in both patterns keeps its version
        /// rather than the empty string.
        /// </summary>
        private void SetPotentialPrivate(string commandOutput)
        {
            foreach (Match matchItem in _failedDependencies.Matches(commandOutput))
            {
                PotentialPrivatePackages.TryAdd(
                    matchItem.Groups["GroupId"].Value + ":" + matchItem.Groups["ArtifactId"].Value,
                    matchItem.Groups["Version"].Value);
            }

            foreach (Match matchItem in _nonExistingDependency.Matches(commandOutput))
            {
                PotentialPrivatePackages.TryAdd(
                    matchItem.Groups["GroupId"].Value + ":" + matchItem.Groups["ArtifactId"].Value,
                    string.Empty);
            }
        }


        /// <summary>
        /// The checks run in order. A non-parseable POM anywhere in stdout wins. Otherwise a
        /// transfer error naming a repository gives PrivateArtifactoryInaccessibleException, and
        /// anything else becomes InstallDependenciesFailureException. Only processOutput is
        /// matched; processError is just carried along.
        /// </summary>
        private static Exception ParseDependencyTreeCommandError(string command, string processOutput, string processError)
        {
            if (Regex.IsMatch(processOutput, BadPomFiles))
            {
                return new InvalidFileException(
                    "Invalid POM file",
                    ResolvingModuleType.Maven,
                    command,
                    processError,
                    processOutput);
            }

            Match result = Regex.Match(processOutput, PrivateArtifactoryErrorRegex);

            if (!result.Success)
            {
                return new InstallDependenciesFailureException(
                    "Failed to install dependencies",
                    ResolvingModuleType.Maven,
                    command,
                    processError,
                    processOutput);
            }

            // All matches are collected, not just the first, so the message has one line per
            // failed transfer, repeats included.
            IEnumerable<string> unresolvedRepositories = Regex.Matches(processOutput, PrivateArtifactoryErrorRegex)
                .Cast<Match>()
                .SelectMany(ExtractUnresolvedRepositories);

            return new PrivateArtifactoryInaccessibleException(
                $"Failed to install dependencies {Environment.NewLine} {string.Join(Environment.NewLine, unresolvedRepositories)}",
                ResolvingModuleType.Maven,
                command,
                processError,
                processOutput);
        }

        /// <summary>
        /// Group 0, the whole match, is skipped, leaving groups 1 and 2. Each captures once per
        /// match, so the zip yields one line: id central with its URL becomes "Repository 'central'
        /// not found at" followed by that URL.
        /// </summary>
        private static IEnumerable<string> ExtractUnresolvedRepositories(Match result)
        {
            IEnumerable<CaptureCollection> captures = result.Groups.Cast<Group>()
                .Skip(1)
                .Select(x => x.Captures);

            return captures.ElementAt(0).Zip(captures.ElementAt(1), (x, y) => new { group1 = x, group2 = y })
                .Select(x => $"Repository '{x.group1}' not found at {x.group2}");
        }
    }
}
