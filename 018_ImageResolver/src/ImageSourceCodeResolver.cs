/*
 * Turns a scan request into either a package resolution or a plain image list, and hands the work
 * for both to the format handler. Each public method first enriches the logger with request
 * details, then times the handler call with a stopwatch and logs the elapsed milliseconds. The two
 * methods differ on failure: package resolution reports errors inside the returned response, while
 * image extraction rethrows them as ImageResolutionException.
 */
using System.Diagnostics;
using ImageResolver.BusinessLogic.Exceptions;
using ImageResolver.Domain;
using ImageResolver.Domain.Models;
using ImageResolver.Domain.ScaResolver;
using ImageResolver.ResolutionResultFormatHandler;
using Peldera.Logging.Abstractions.Enriching;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver;

public class ImageSourceCodeResolver : IImageSourceCodeResolver
{
    private readonly IExtendedLogger _logger;
    private readonly IExtendedLoggerEnricher _loggerEnricher;
    private readonly IResolutionResultFormatHandler _formatHandler;

    public ImageSourceCodeResolver(IExtendedLogger logger, IExtendedLoggerEnricher loggerEnricher,
        IResolutionResultFormatHandler formatHandler)
    {
        _logger = logger;
        _loggerEnricher = loggerEnricher;
        _formatHandler = formatHandler;
    }

    public async Task<ImagesSourceCodeResolverResponse> ExtractImagesAndResolvePackages(
        SourceCodeScanModel input)
    {
        // Enriching before the try block means every log line from this call carries ScanId and
        // TenantId, including the error log.
        _loggerEnricher.Enrich(new
        {
            input.ScanId,
            input.TenantId
        });

        var sw = new Stopwatch();
        // The null-conditional keeps a missing image list as null instead of throwing here.
        var images = input.Images?.ToList();

        try
        {
            _logger.Info($"Start to extract images from source code files and resolve packages with request: {input}");

            sw.Start();
            var resolutionResult =
                await _formatHandler.HandleInputAndResolve(input.ScanId.ToString(), input.TenantId,
                    input.ProjectFolderPath,
                    images, input.InputFilesToScan);
            sw.Stop();

            _logger
                .Info(
                    $"Successfully finished to resolve source code images and resolve packages for request at miliseconds:{sw.ElapsedMilliseconds}. Input: {input}");
            return new ImagesSourceCodeResolverResponse(resolutionResult);
        }
        catch (Exception ex)
        {
            // Failures are not rethrown. The caller gets an invalid response that holds the
            // message and the exception, with Result left null.
            var error =
                $"Could not complete source code image resolution for input: {input}. {ex.Message}";
            _logger.Error(error, ex);
            return new ImagesSourceCodeResolverResponse(null, error, ex);
        }
    }

    public List<ImagePath>
        ExtractImages(string projectFolderPath, InputFilesToScan inputFilesToScan, List<string> images)
    {
        // The settings-file list falls back to an empty list, so a null value logs as an empty
        // string instead of making string.Join throw.
        _loggerEnricher.Enrich(new
        {
            ProjectFolderPath = projectFolderPath,
            ImageInputList = string.Join(',', images),
            images = string.Join(',', images),
            AnalyzedSettingsFiles = string.Join(',', inputFilesToScan.AnalyzedSettingsFiles ?? new List<string>())
        });

        var sw = new Stopwatch();

        try
        {
            _logger.Info("Start to extract images from source code files");

            sw.Start();
            var output = _formatHandler.HandleInput(projectFolderPath, images, inputFilesToScan);
            sw.Stop();

            _logger
                .Info(
                    $"Successfully finished to extract images from source code files for request at miliseconds:{sw.ElapsedMilliseconds}.");
            return output;
        }
        catch (Exception ex)
        {
            var error =
                "Could not complete to extract images from source code files. " + ex.Message;
            _logger.Error(error, ex);
            // Unlike the async method, this one rethrows. The new exception carries only the
            // message text of the original.
            throw new ImageResolutionException("Could not extract images. Error: " + ex.Message);
        }
    }
}




/// <summary>
/// Outcome of a resolution call. Validity depends only on whether an error string was supplied, not
/// on whether Result is null.
/// </summary>
public class ImagesSourceCodeResolverResponse
{
    public bool IsValid { get; }
    public ContainerResolution Result { get; }
    public string Error { get; }
    public Exception Exception { get; }

    public ImagesSourceCodeResolverResponse(ContainerResolution result, string error = null,
        Exception exception = null)
    {
        // Example: passing only a result leaves error null, so IsValid is true. Passing (null,
        // message, ex) makes IsValid false. An empty-string error also counts as invalid.
        IsValid = error == null;
        Result = result;
        Error = error;
        Exception = exception;
    }
}
