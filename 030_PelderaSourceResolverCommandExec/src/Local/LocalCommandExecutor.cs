using System;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

namespace Peldera.SourceResolver.CommandExecution.Local;

/// <summary>
/// Runs commands on this machine through the shell (bash -c, or cmd /c on Windows), in the
/// request's working directory, as the current user context. A failed run whose output or error
/// matches one of the request's retry rules is run again, up to MaxAttempts runs in all.
/// </summary>
public sealed class LocalCommandExecutor : ICommandExecutor
{
    private const int MaxAttempts = 3;

    private readonly IProcessManager _processManager;
    private readonly IUserContextProvider _userContextProvider;
    private readonly IScanArgumentsProvider _scanArgumentsProvider;
    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public LocalCommandExecutor(
        IProcessManager processManager,
        IUserContextProvider userContextProvider,
        IScanArgumentsProvider scanArgumentsProvider,
        IOperatingSystemProvider operatingSystemProvider,
        IFileSystem fileSystem,
        IExtendedLogger logger
    )
    {
        _processManager = processManager;
        _userContextProvider = userContextProvider;
        _scanArgumentsProvider = scanArgumentsProvider;
        _operatingSystemProvider = operatingSystemProvider;
        _fileSystem = fileSystem;
        _logger = logger;
    }

    /// <summary>
    /// Output is kept only when the request reads it; the error stream is always kept.
    /// </summary>
    public Task<CommandResult> ExecuteCommand(CommandRequest request) =>
        ExecuteWithRetries(
            request,
            () => RunAsync(
                request,
                request.Command,
                request.ReadOutput ? ProcessCapture.Both() : ProcessCapture.Error()
            )
        );

    /// <summary>
    /// Standard output is redirected into a temporary file of the user context, which becomes the
    /// result's Output and is deleted afterwards.
    /// </summary>
    public Task<CommandResult> ExecuteCommandAndReadOutputFile(CommandRequest request) =>
        ExecuteWithRetries(
            request,
            async () =>
            {
                var outputFilePath = GetUserContext(request).GetTempFilePath();
                try
                {
                    var result = await RunAsync(
                        request,
                        request.Command + " > " + outputFilePath,
                        ProcessCapture.Error()
                    );
                    var output = _fileSystem.File.Exists(outputFilePath)
                        ? await _fileSystem.File.ReadAllTextAsync(outputFilePath)
                        : string.Empty;
                    return new CommandResult(output, result.Error, result.ExitCode);
                }
                finally
                {
                    if (_fileSystem.File.Exists(outputFilePath))
                    {
                        _fileSystem.File.Delete(outputFilePath);
                    }
                }
            }
        );

    public async Task<bool> IsCommandSuccessfullyExecuted(CommandRequest request) =>
        (await ExecuteCommandAndReadOutputFile(request)).Success;

    private async Task<CommandResult> ExecuteWithRetries(
        CommandRequest request,
        Func<Task<CommandResult>> run
    )
    {
        for (var attempt = 1; ; attempt++)
        {
            var result = await run();
            if (
                result.Success
                || attempt >= MaxAttempts
                || !request.RetryRules.Any(rule =>
                    rule.IsMatch(result.Error) || rule.IsMatch(result.Output)
                )
            )
            {
                return result;
            }

            _logger.Warning(
                $"Command: {request.Command} failed with a retryable error, running it again ({attempt}/{MaxAttempts})"
            );
        }
    }

    private async Task<CommandResult> RunAsync(
        CommandRequest request,
        string command,
        ProcessCapture capture
    )
    {
        // Commands use shell syntax (&&, $(...), source), so they are handed to the shell as one
        // argument. Off Windows it is wrapped in double quotes unescaped: callers write \" for a
        // quote that must reach the shell.
        var (shell, shellArgs) = _operatingSystemProvider.IsWindows()
            ? ("cmd", "/c " + command)
            : ("/bin/bash", "-c \"" + command + "\"");

        // The process manager starts the child with a cleared environment, so the user context
        // supplies it (PATH, HOME, scan and request variables) and may switch the user.
        var (processName, args, environmentVariables) = GetUserContext(request)
            .AdaptExecutionParams(shell, shellArgs, request.EnvironmentVariables);

        _logger.Debug($"Running command: {request.Command} in: {request.WorkingDirectory}");

        using var process =
            _processManager.ExecuteProcess(
                request.WorkingDirectory,
                processName,
                args,
                environmentVariables
            ) ?? throw new InvalidOperationException($"Failed to start: {processName} {args}");

        // Both streams are always drained, so a full pipe never blocks the child. The trailing line
        // break is dropped, so a one-word answer such as "true" compares as it is printed.
        var outputTask = process.StandardOutput.ReadToEndAsync();
        var errorTask = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        var output = await outputTask;
        var error = await errorTask;

        _logger.Debug($"Command: {request.Command} exited with code: {process.ExitCode}");

        return new CommandResult(
            capture.CaptureOutput ? output.TrimEnd() : string.Empty,
            capture.CaptureError ? error.TrimEnd() : string.Empty,
            process.ExitCode
        );
    }

    /// <summary>
    /// Root requests, and requests made before a user context is set, run as the current process
    /// user with its environment (DefaultUserContext).
    /// </summary>
    private IUserContext GetUserContext(CommandRequest request) =>
        (request.Root ? null : _userContextProvider.GetUserContext())
        ?? new DefaultUserContext(
            _scanArgumentsProvider.GetScanArguments() ?? new ScanArguments(),
            _operatingSystemProvider,
            _fileSystem
        );
}
