/*
 * Wraps another command executor, lets it run each command, and then uploads a plain-text record
 * of that run to object storage. The record holds the working directory, command, exit code,
 * output and error. It is stored under the key "<scanId>/command-execution/<guid>.txt" in the
 * configured bucket. Scan arguments are read once in the constructor; if they are null, every
 * upload is skipped with a debug log. Storage-service exceptions are logged as warnings and
 * swallowed, so the caller still gets the command's result unchanged.
 */
using System;
using System.IO.Abstractions;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.S3Storage;
using Peldera.SourceResolver.Infrastructure.S3Storage.Exceptions;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.CommandExecution.Decorators;

public sealed class WriteToS3 : WriteToS3Decorator
{
    private readonly IS3Configuration _s3Configuration;
    private readonly IS3StorageService _s3StorageService;
    private readonly IScanArguments? _scanArguments;
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;

    public WriteToS3(
        IS3Configuration s3Configuration,
        IScanArgumentsProvider scanArgumentsProvider,
        ICommandExecutor commandExecutor,
        IS3StorageService s3StorageService,
        IExtendedLogger logger,
        IFileSystem fileSystem
    )
        : base(commandExecutor)
    {
        // Read once here, so the provider is never asked again for later requests.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _s3Configuration = s3Configuration;
        _s3StorageService = s3StorageService;
        _logger = logger;
        _fileSystem = fileSystem;
    }

    public override async Task<CommandResult> ExecuteCommand(CommandRequest request)
    {
        var commandsResult = await base.ExecuteCommand(request);

        // The upload starts only after the command completes and is awaited before the result is
        // returned. A null WorkingDirectory renders as empty text in the record.
        await UploadFile(request.WorkingDirectory!, request.Command, commandsResult);

        return commandsResult;
    }

    public override async Task<CommandResult> ExecuteCommandAndReadOutputFile(
        CommandRequest request
    )
    {
        var commandsResult = await base.ExecuteCommandAndReadOutputFile(request);

        await UploadFile(request.WorkingDirectory!, request.Command, commandsResult);

        return commandsResult;
    }

    /// <summary>
    /// Goes through this class's own ExecuteCommandAndReadOutputFile rather than the base success
    /// check, so a success check also uploads a record.
    /// </summary>
    public override async Task<bool> IsCommandSuccessfullyExecuted(CommandRequest request) =>
        (await ExecuteCommandAndReadOutputFile(request)).Success;

    private async Task UploadFile(
        string workingDirectory,
        string command,
        CommandResult processOutput
    )
    {
        if (_scanArguments is null)
        {
            _logger.Debug(
                $"Cannot upload {command} result because {nameof(_scanArguments)} are not initialized"
            );
            return;
        }

        var commandContent =
            $"Working Directory: {workingDirectory}\n" +
            $"Command: {command}\n" +
            $"Exit Code: {processOutput.ExitCode}\n" +
            $"Output:\n{processOutput.Output}\n" +
            $"Error:\n{processOutput.Error}";

        var stream = commandContent.ToStream();
        var scanId = _scanArguments.ScanId;
        // A new GUID per run keeps records from overwriting each other. For example, scan id 42
        // yields 42, then "command-execution", then "<guid>.txt", joined with the platform's path
        // separator.
        var fileName = $"{Guid.NewGuid()}.txt";
        var keyName = _fileSystem.Path.Combine(scanId.ToString(), "command-execution", fileName);
        var bucketName = _s3Configuration.BucketName;

        // Logged before the upload is attempted, so this line appears even when the upload then
        // fails.
        _logger.Info($"Wrote command: {command} information to: {keyName}");

        try
        {
            await _s3StorageService.UploadFileAsync(stream, keyName, bucketName);
        }
        catch (S3StorageServiceException exception)
        {
            // Only S3StorageServiceException is caught here. Any other exception propagates to the
            // caller even though the command has already run.
            _logger.Warning($"{exception.ErrorCode}: {exception.Message}", exception);
        }
    }
}
