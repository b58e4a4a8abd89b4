/*
 * Chooses which Python executable service backs a PipCommandExecutor. Create walks the requested
 * versions in priority order and looks up the single registered IPipExecutableService for each. It
 * runs that service's installation verification command and returns an executor bound to the first
 * version that passes. Each failed version is logged before the next is tried. When no version
 * passes, or the list is empty, Create returns null, so callers must check the result.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure.EmbeddedResources;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Pip.CommandExecution
{
    internal sealed class PipCommandExecutorFactory
        : IPipCommandExecutorFactory
    {
        private readonly IEnumerable<IPipExecutableService> _commandsProviders;
        private readonly IOperatingSystemProvider _operatingSystemProvider;
        private readonly IScanArgumentsProvider _scanArgumentsProvider;
        private readonly ICommandExecutor _commandExecutor;
        private readonly IExtendedLogger _logger;
        private readonly IEmbeddedResourceProvider _embeddedResourceProvider;
        private readonly IFileSystem _fileSystem;

        public PipCommandExecutorFactory(
            IEnumerable<IPipExecutableService> commandsProviders,
            IOperatingSystemProvider operatingSystemProvider,
            IScanArgumentsProvider scanArgumentsProvider,
            ICommandExecutor commandExecutor,
            IExtendedLogger logger, IEmbeddedResourceProvider embeddedResourceProvider, IFileSystem fileSystem)
        {
            _operatingSystemProvider = operatingSystemProvider;
            _scanArgumentsProvider = scanArgumentsProvider;
            _commandsProviders = commandsProviders;
            _commandExecutor = commandExecutor;
            _logger = logger;
            _embeddedResourceProvider = embeddedResourceProvider;
            _fileSystem = fileSystem;
        }

        public async Task<IPipCommandExecutor> Create(IEnumerable<PythonVersion> versionsByPriority)
        {
            // The sequence is materialized once, so it is enumerated only a single time.
            var versions = versionsByPriority.ToArray();
            foreach (var resolveVersion in versions)
            {
                // Single throws InvalidOperationException when no provider, or more than one, is
                // registered for a version, instead of moving on to the next version.
                var commandsProvider =
                    _commandsProviders.Single(x => x.PythonVersion == resolveVersion);

                if (await IsInstalled(commandsProvider))
                {
                    // The factory's own dependencies are passed unchanged, so only the chosen
                    // commandsProvider differs between executors.
                    return new PipCommandExecutor(
                        _operatingSystemProvider,
                        _scanArgumentsProvider,
                        commandsProvider,
                        _commandExecutor,
                        _logger,
                        _embeddedResourceProvider, 
                        _fileSystem);
                }

                _logger.Info(
                    $"No installed tool was found for Python {resolveVersion}, trying the fallback...");
            }

            return null;
        }

        /// <summary>
        /// A successful run of the service's verification command counts as the executable being
        /// installed.
        /// </summary>
        private Task<bool> IsInstalled(
            IPipExecutableService commandsProvider)
        {
            return _commandExecutor.IsCommandSuccessfullyExecuted(new CommandRequest(
                commandsProvider.GetInstallationVerificationCommand(),
                commandsProvider.ExecutionEnvironment));
        }
    }
}
