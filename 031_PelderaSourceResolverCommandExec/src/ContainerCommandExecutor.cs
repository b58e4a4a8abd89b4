using System.IO.Abstractions;

using Peldera.Infra;
using Peldera.SourceResolver.CommandExecution.Container.CommandsFactory;
using Peldera.SourceResolver.CommandExecution.Container.CommandsFactory.Kubernetes;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.CommandExecution.Container
{
    /// <summary>
    /// Represents a class that executes commands in a container.
    /// </summary>
    public sealed class ContainerCommandExecutor : ICommandExecutor
    {
        private readonly IFileSystem _fileSystem;
        private readonly IScanArguments _scanArguments;
        private readonly ICommandExecutor _commandExecutor;
        private readonly IContainerCommandsFactory _commandsFactory;
        private readonly IPackageManagerImageProvider _packageManagerImageProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerCommandExecutor"/> class.
        /// </summary>
        /// <param name="fileSystem">The file system.</param>
        /// <param name="commandExecutor">The command executor.</param>
        /// <param name="commandsFactory">The container commands factory.</param>
        /// <param name="scanArgumentsProvider">The scan arguments.</param>
        /// <param name="packageManagerImageProvider">The package manager image provider.</param>
        public ContainerCommandExecutor(
            IFileSystem fileSystem,
            ICommandExecutor commandExecutor,
            IContainerCommandsFactory commandsFactory,
            IScanArgumentsProvider scanArgumentsProvider,
            IPackageManagerImageProvider packageManagerImageProvider)
        {
            _fileSystem = fileSystem;
            _commandExecutor = commandExecutor;
            _commandsFactory = commandsFactory;
            _scanArguments = scanArgumentsProvider.GetScanArguments();
            _packageManagerImageProvider = packageManagerImageProvider;
        }

        /// <summary>
        /// Executes the command asynchronously.
        /// </summary>
        /// <param name="request">The command request.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task<CommandResult> ExecuteCommand(CommandRequest request)
        {
            // Default environments, and environments whose image resolves to empty or whitespace,
            // run on the host without any container wrapping.
            if (ShouldUseLocalCommandLine(request))
            {
                return await _commandExecutor.ExecuteCommand(request);
            }

            // The container name comes from the release name parsed at startup plus this scan's
            // execution ID, so ContainerInitializer.Start must have run first.
            var containerName = request.ExecutionEnvironment.GetContainerName(ContainerInitializer.ReleaseName, _scanArguments.InternalExecutionId);

            // The cd prefix must be added before the command is wrapped, so that it runs inside
            // the container rather than on the host.
            ChangeWorkingDirToRelativeDir(request);

            // This mutates the caller's request, so the same request object must not be passed
            // here twice or it would be wrapped again.
            request.Command = _commandsFactory.CreateExecuteCommand(containerName, request.Command);
            // Root is forced for every container call, whatever the caller set.
            request.Root = true;

            return await _commandExecutor.ExecuteCommand(request);
        }

        /// <summary>
        /// Executes the command and return its output file.
        /// </summary>
        /// <param name="request">The command request.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task<CommandResult> ExecuteCommandAndReadOutputFile(CommandRequest request)
        {
            if (ShouldUseLocalCommandLine(request))
            {
                return await _commandExecutor.ExecuteCommandAndReadOutputFile(request);
            }

            // The path is built from the host's temp directory, but the redirect and the cat below
            // both run inside the container. The file is never deleted here.
            var fileFullPath = _fileSystem.Path.Combine(_fileSystem.Path.GetTempPath(), _fileSystem.Path.GetRandomFileName());

            // The redirect appends (>>), so any content already in the file is kept ahead of the
            // new output.
            request.Command += " >> " + fileFullPath;

            // This first call runs the real command, and its output goes only to the file.
            var commandResult = await ExecuteCommand(request);

            if (commandResult.ExitCode != 0)
            {
                return commandResult;
            }

            // The file is read by a second container command in the same execution environment. No
            // working directory is given, so it relies on fileFullPath being absolute.
            var readOutputResult = await ExecuteCommand(new CommandRequest($"cat {fileFullPath}", request.ExecutionEnvironment));

            if (readOutputResult.ExitCode == 0)
            {
                // This copies output, error and exit code into a new result and carries no other
                // fields over.
                return new CommandResult(readOutputResult.Output, readOutputResult.Error, readOutputResult.ExitCode);
            }

            return readOutputResult;
        }

        /// <summary>
        /// Executes the command asynchronously.
        /// </summary>
        /// <param name="request">The command request.</param>
        /// <returns>A task representing the asynchronous operation that returns a value of type <see cref="bool"/>.</returns>
        public async Task<bool> IsCommandSuccessfullyExecuted(CommandRequest request)
        {
            var executionResult = await ExecuteCommandAndReadOutputFile(request);

            return executionResult.Success;
        }

        /// <summary>
        /// Determines whether command execution should use local command line runner.
        /// </summary>
        /// <param name="request"></param>
        /// <returns>True if default execution environment, otherwise false.</returns>
        private bool ShouldUseLocalCommandLine(CommandRequest request)
        {
            // Default is checked first, so the image provider is never asked about the Default
            // environment.
            return request.ExecutionEnvironment == ExecutionEnvironment.Default ||
                   string.IsNullOrWhiteSpace(_packageManagerImageProvider.GetPackageManagerImage(request.ExecutionEnvironment));
        }

        private void ChangeWorkingDirToRelativeDir(CommandRequest request)
        {
            // A null or empty working directory leaves the command untouched.
            if (string.IsNullOrEmpty(request.WorkingDirectory))
            {
                return;
            }

            // The scan root is stripped with the trailing slash first and then without it, so the
            // root itself becomes empty. Example: with ID 42, /tmp/scans/42/app/src gives app/src
            // and /tmp/scans/42 gives an empty string.
            var relativeWorkingDir = request.WorkingDirectory.Replace(@"/tmp/scans/" + _scanArguments.InternalExecutionId + "/", string.Empty);
            relativeWorkingDir = relativeWorkingDir.Replace(@"/tmp/scans/" + _scanArguments.InternalExecutionId, string.Empty);
            // The result is relative, so the cd depends on the container's starting directory. The
            // path is single-quoted so spaces and quotes survive bash.
            request.Command = (!relativeWorkingDir!.IsNullOrEmpty()) ? $"cd {relativeWorkingDir.WrapWithSingleQuotes()}; " + request.Command : request.Command ?? string.Empty;
        }
    }
}
