/*
 * Resolves a pip manifest into a dependency graph inside a freshly created virtual environment
 * under the temporary files path. ResolveDependencies builds an optional https_proxy variable,
 * creates the environment, and installs the graph tooling modules. It then lets the single
 * strategy that accepts the current scan install the manifest. Finally, it parses the generated
 * graph into the resolution service, together with the strategy's partial flag and its potentially
 * private packages. Any exception is turned into a status and message on the service instead of
 * being rethrown, and the environment folder wrapper is disposed in every case.
 */
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Pip.CommandExecution;
using Peldera.SourceResolver.Pip.Models;
using Peldera.SourceResolver.Pip.Parsers;
using Environment = System.Environment;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;

namespace Peldera.SourceResolver.Pip.DependencyResolution;

internal sealed class RequirementsResolution : IPipResolutionService
    {
        private readonly IEnumerable<IInstallPipDependenciesStrategy> _installPipDependenciesStrategies;
        private readonly IOperatingSystemProvider _operatingSystemProvider;
        private readonly IPipOutputGraphParser _outputGraphParser;
        private readonly IPipRequirementsParser _requirementsParser;
        private readonly CancellationToken _cancellationToken;
        private readonly IScanArguments _scanArguments;
        private readonly IProxyBuilder _proxyBuilder;

        private readonly string _temporaryFilesPath;
        private readonly IExtendedLogger _logger;
        private readonly IFileSystem _fileSystem;

        public RequirementsResolution(IEnumerable<IInstallPipDependenciesStrategy> installPipDependenciesStrategies, 
            ICancellationTokenProvider cancellationTokenProvider, IOperatingSystemProvider operatingSystemProvider, IProjectContextProvider projectContextProvider,
            IPipRequirementsParser requirementsParser, IPipOutputGraphParser outputGraphParser, IProxyBuilder proxyBuilder, IExtendedLogger logger, IFileSystem fileSystem)
        {
            var projectContext = projectContextProvider.GetProjectContext();
            _temporaryFilesPath = projectContext.TemporaryFilesPath;
            _scanArguments = projectContext.ScanArguments;
            
            _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();

            _installPipDependenciesStrategies = installPipDependenciesStrategies;
            _operatingSystemProvider = operatingSystemProvider; 
            _outputGraphParser = outputGraphParser;
            _requirementsParser = requirementsParser;
            _proxyBuilder = proxyBuilder;
            _fileSystem = fileSystem;
            _logger = logger;
        }

        public async Task ResolveDependencies(IDependencyResolutionService dependencyResolutionService, IPipCommandExecutor commandExecutor, string baseDirectory,
            string manifestFilePath)
        {

            // Without an executor nothing can run, so only the message is set and the resolver
            // status is left unchanged.
            if (commandExecutor is null)
            {
                dependencyResolutionService.SetMessage("No Pip package manager is installed");
                _logger.Error("No Pip package manager is installed");
                return;
            }

            // The environment variable dictionary exists only when a proxy string was produced;
            // otherwise null is passed down to every install command.
            var proxy = _proxyBuilder.GetProxy(_scanArguments.Proxies, false);
            var proxyEnvVars = !string.IsNullOrEmpty(proxy)
                ? new Dictionary<string, string> { { "https_proxy", proxy } }
                : null;

            // The property returns a new GUID on each read, so it is read once and the same name
            // is used for the whole run.
            string envName = GenerateVirtualEnvName;
            var venvPath = _fileSystem.Path.Combine(_temporaryFilesPath, envName);
            // The virtual environment is created from the manifest's folder under the base
            // directory, not from the base directory itself.
            var dependenciesPath = _fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(manifestFilePath) ?? string.Empty);
            DisposableFolder? envFolder = null;
            try
            {
                await commandExecutor.CreateVirtualEnv(venvPath, dependenciesPath);
                // The folder wrapper is created only after CreateVirtualEnv returns, so the
                // finally block disposes it only in that case.
                envFolder = CreateEnvFolder(venvPath);

                var installationResult = await TryToInstallDependencies(proxyEnvVars, commandExecutor, manifestFilePath, baseDirectory, venvPath);
                await ResolveGraphDependencies(dependencyResolutionService, installationResult, commandExecutor, manifestFilePath, baseDirectory, venvPath);
            }
            catch (PackageManagerException ex)
            {
                ex.Log(_logger);
                dependencyResolutionService.SetDependencyResolverStatus(ex.Status);
                dependencyResolutionService.SetMessage("Pip package manager failed - " + ex.Message);
            }
            catch (Exception ex)
            {
                _logger.Warning("RequirementsResolution failed.", ex);
                dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
                dependencyResolutionService.SetMessage("Pip package manager failed - " + ex.Message);
            }
            finally
            {
                // Disposal runs on success and on both failure paths.
                envFolder?.Dispose();
            }
        }

        private async Task<InstallationResultDto> TryToInstallDependencies(IDictionary<string, string>? proxyEnvVars, IPipCommandExecutor commandExecutor, string requirementsFilePath, string baseDirectory, string venvPath)
        {
            // The dependency tree and graphviz modules are installed before the manifest, because
            // GenerateDependencyGraph later relies on the environment they are installed into.
            await commandExecutor.InstallPipDependencyTreeModule(proxyEnvVars, venvPath, baseDirectory);
            await commandExecutor.InstallGraphvizModule(proxyEnvVars, venvPath, baseDirectory);

            // If there are no extra arguments for Python, additionalParameters stays null and the
            // strategies receive null.
            _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.PYTHON, out var additionalParameters);

            // Single throws unless exactly one registered strategy accepts; that exception falls
            // into the general catch and is reported as FailedToResolve.
            var strategy = _installPipDependenciesStrategies.Single(strategy => strategy.CanInstall());
            return await strategy.TryInstall(venvPath, baseDirectory, requirementsFilePath, additionalParameters, commandExecutor,
                proxyEnvVars);
        }

        private async Task ResolveGraphDependencies(IDependencyResolutionService dependencyResolutionService, InstallationResultDto installationResult, IPipCommandExecutor pipCommandExecutor,
            string requirementsFilePath, string directoryName, string venvPath)
        {
            // The graph is generated even after a partial install, so whatever did install is
            // still reported.
            var graphCommandResult = await pipCommandExecutor.GenerateDependencyGraph(venvPath, directoryName);

            //Required to avoid repeated direct dependencies on some older SDKs.
            var requirementPackagesNames = (await GetPackageNames(requirementsFilePath)).ToHashSet();

            // The parser receives the set of names declared in the manifest together with the raw
            // graph output.
            _outputGraphParser.Parse(dependencyResolutionService, requirementPackagesNames, graphCommandResult.Output);
            
            // The status comes only from the strategy's flag: a partial install reports
            // PartialResults, and anything else reports FullResults.
            var status = installationResult.IsPartialResult ? DependencyResolverStatus.PartialResults : DependencyResolverStatus.FullResults;
            dependencyResolutionService.AddPotentialPrivatePackage(installationResult.PotentialPrivate);
            dependencyResolutionService.SetDependencyResolverStatus(status);
        }
        
        private async Task<IEnumerable<string>> GetPackageNames(string requirementsFilePath)
        {
            var requirementsContent = await _fileSystem.File.ReadAllLinesAsync(requirementsFilePath, _cancellationToken);
            // The manifest is read again here, independently of any read done by the install
            // strategy.
            return _requirementsParser.ParsePackagesNames(requirementsContent);
        }

        private DisposableFolder CreateEnvFolder(string venvPath)
        {
            return new DisposableFolder(venvPath, _logger, _operatingSystemProvider, _fileSystem);
        }
        
        private static string GenerateVirtualEnvName { get => Guid.NewGuid().ToString(); }
    }
