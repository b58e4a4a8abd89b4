/*
 * Runs the external image-resolver CLI for either explicit images or Dockerfiles and reads its
 * JSON output into a ContainerResolutionResult. If a client proxy is configured, Resolve prepares
 * proxy variables. It also names a random output file under the base directory and, unless the
 * scan arguments supply a cache path, creates a cache folder in the user's temp path. The command
 * generator turns these into a command, the executor runs it, and the log handler collects the
 * CLI's log files. In a finally block, the output file and any cache folder created here are
 * removed; a supplied cache path is left in place.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Docker.ImageResolver.CommandExecutor;
using Peldera.SourceResolver.Docker.ImageResolver.CommandGenerator;
using Peldera.SourceResolver.Docker.ImageResolver.LogHandler;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.Json;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.PermissionsManagement;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.SourceResolver.PackageManagersDomain.Models.ContainerScan;
using Newtonsoft.Json;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.Docker.ImageResolver;

public sealed class ImageResolverClient : IImageResolverClient
{
    private readonly IExtendedLogger _logger;
    private readonly IImageResolverCommandExecutor _imageResolverCommandExecutor;
    private readonly IClientProxyService _clientProxyService;
    private readonly IImageResolverCommandGenerator _imageResolverCommandGenerator;
    private readonly IFileSystem _fileSystem;
    private readonly IScanArguments _scanArguments;
    private readonly IImageResolverLogHandler _logHandler;
    private readonly IUserContext _userContext;
    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly IPermissionsManager _permissionsManager;
    private readonly ICustomConverter _customConverter;

    public ImageResolverClient(IExtendedLogger logger, IImageResolverCommandExecutor imageResolverCommandExecutor,
        IUserContextProvider userContextProvider, IClientProxyService clientProxyService, IImageResolverCommandGenerator imageResolverCommandGenerator,
        IFileSystem fileSystem, IScanArgumentsProvider scanArgumentsProvider, IImageResolverLogHandler logHandler,
        IOperatingSystemProvider operatingSystemProvider, IPermissionsManager permissionsManager, ICustomConverter customConverter)
    {
        _logger = logger;
        _imageResolverCommandExecutor = imageResolverCommandExecutor;
        _clientProxyService = clientProxyService;
        _imageResolverCommandGenerator = imageResolverCommandGenerator;
        _fileSystem = fileSystem;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _logHandler = logHandler;
        _userContext = userContextProvider.GetUserContext();
        _operatingSystemProvider = operatingSystemProvider;
        _permissionsManager = permissionsManager;
        _customConverter = customConverter;
    }

    public async Task<ContainerResolutionResult> Resolve(string baseDirectory,
        string scanId, string tenantId, 
        IEnumerable<string> images = null, IEnumerable<string> dockerFiles = null, IEnumerable<string> settingsFiles = null)
    {
        // This empty result (both parts null) is what every early exit and a non-zero CLI exit
        // return.
        var resolvedDependencies = new ContainerResolutionResult(null, null);

        // The method skips only when both are null. Empty but non-null collections still go on to
        // the CLI check and the command build.
        if (images == null && dockerFiles == null)
        {
            return resolvedDependencies;
        }

        // This check runs before any file or folder is created, so this early return leaves
        // nothing to clean up.
        if (!await _imageResolverCommandExecutor.IsImageResolverCliExists())
        {
            _logger.Warning("image-resolver CLI is not available, image-resolution ignored.");
            _logger.Debug($"image-resolver CLI not found at path {_imageResolverCommandGenerator.ExecutablePath}.");

            return resolvedDependencies;
        }

        Proxy proxyVariables = null;
        // Without a configured client proxy, null proxy variables are passed to the command
        // generator.
        if (_clientProxyService.GetClientProxy() != null)
        {
            proxyVariables = _clientProxyService.GetProxyVariables();
        }

        // Uses the random generated file name to avoid a name clash
        var outputFile = _fileSystem.Path.Combine(baseDirectory, _userContext.GetRandomFileName());
        // Wrapped so the output file can be deleted once resolution finishes, on every path below.
        var disposableOutputFile = new Disposable(() => _fileSystem.DeleteFile(outputFile, _logger), _logger);

        DisposableFolder disposableCacheFolderPath = null;
        var cachePathFromArgs = _scanArguments.ContainersImagesCachePath;
        // A cache path from the scan arguments is used as given and never deleted here; only the
        // folder generated below is owned and disposed by this method.
        if (cachePathFromArgs.IsNullOrEmpty())
        {
            // In order to have a consistent experience doesn't matter whether it is a Linux/Windows container or Windows/Linux host,
            // we are going to put the cache in the windows temp folder if scan is running in Windows env or in Linux temp folder if it is running in Linux env guaranteeing you don't need permission to create it
            cachePathFromArgs = _fileSystem.Path.Combine(_userContext.GetUserTempPath(), Guid.NewGuid().ToString());
            // A new GUID gives each call its own folder, and Create() makes it exist before the
            // CLI runs.
            disposableCacheFolderPath = new DisposableFolder(cachePathFromArgs, _logger, _operatingSystemProvider,
                _userContext, _permissionsManager, _fileSystem).Create();
        }

        // Image mode wins whenever images has at least one element. For example, images ["app:1"]
        // builds only the image command even if Dockerfiles are also passed. A null images value
        // makes `?.Count() > 0` false and leads to the Dockerfile command.
        var command = images?.Count() > 0 ? 
            _imageResolverCommandGenerator.BuildImagesResolutionCommand(images, scanId, tenantId, outputFile, cachePathFromArgs, proxyVariables) : 
            _imageResolverCommandGenerator.BuildDockerFilesResolutionCommand(
                baseDirectory, scanId, tenantId, outputFile, dockerFiles, settingsFiles, proxyVariables, cachePathFromArgs);

        try
        {
            var processOutput = await _imageResolverCommandExecutor.InvokeCli(command);
            // A null process output skips both log collection and the exit-code check, and
            // execution goes straight to reading the output file.
            if (processOutput != null)
            {
                // Logs are collected before the exit code is checked, so they are handled for
                // failed runs as well.
                var logsDirectory = _imageResolverCommandGenerator.GetLogsDirectory();
                await _logHandler.CollectLogFiles(logsDirectory, processOutput.Output);
            }

            // On a non-zero exit the output and cache are disposed in the finally block.
            if (processOutput != null && processOutput.ExitCode != 0)
            {
                _logger.Warning($"ImageResolverCli dependency resolution step has failed with exit code {processOutput.ExitCode}, output error: {processOutput.Error}");
                return resolvedDependencies;
            }

            // Deserialization errors surface as JsonSerializationException; the cleanup in the finally
            // block still runs.
            resolvedDependencies = await ReadContainerResolutionResult(outputFile);
        }
        finally
        {
            // The output file is deleted before the cache folder. This runs on success, on a
            // non-zero exit and on exceptions alike.
            disposableOutputFile.Dispose();
            disposableCacheFolderPath?.Dispose();
        }

        return resolvedDependencies;
    }

    /// <summary>
    /// Every exception from the converter is rethrown with the file path in its message and the
    /// original kept as the inner exception.
    /// </summary>
    private async Task<ContainerResolutionResult> ReadContainerResolutionResult(string filePath)
    {
        ContainerResolutionResult containerResolutionResult;
        try
        {
            containerResolutionResult = await _customConverter.DeserializeFromJsonFile<ContainerResolutionResult>(filePath);
        }
        catch (Exception ex)
        {
            throw new JsonSerializationException($"Could not deserialize the resolved containers from {filePath}", ex);
        }

        return containerResolutionResult;
    }
}
