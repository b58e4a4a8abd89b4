/*
 * Collects the container images a project uses and, when Syft is available, resolves them into
 * packages. HandleInput merges two sources. The offline resolver finds images through Dockerfiles
 * and settings files, and the registered YAML extractors pull images from Docker Compose and Helm
 * files, with those locations made relative to the base directory. HandleInputAndResolve checks
 * for Syft first, reuses HandleInput, then passes the combined list to Syft. YAML extraction
 * failures are logged and dropped, whereas other failures become ImageResolutionException.
 */
using ImageResolver.BusinessLogic;
using ImageResolver.BusinessLogic.Exceptions;
using ImageResolver.BusinessLogic.Syft;
using ImageResolver.Domain;
using ImageResolver.Domain.FileExtractors.FilesExtractor;
using ImageResolver.Domain.Models;
using ImageResolver.Domain.Proxy;
using ImageResolver.Domain.Yaml;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.ResolutionResultFormatHandler;

public class ResolutionResultFormatHandler : IResolutionResultFormatHandler
{
    private readonly ISyftImageResolver _syftImageResolver;
    private readonly IOfflineImageResolver _imageResolver;
    private readonly IFilesExtractor _filesExtractor;
    private readonly IExtendedLogger _logger;
    private readonly IEnumerable<IYamlImageExtractor> _yamlImageExtractors;

    public ResolutionResultFormatHandler(ISyftImageResolver syftImageResolver, IOfflineImageResolver imageResolver,
        IFilesExtractor filesExtractor, IExtendedLogger logger, IEnumerable<IYamlImageExtractor> yamlImageExtractors)
    {
        _syftImageResolver = syftImageResolver;
        _imageResolver = imageResolver;
        _filesExtractor = filesExtractor;
        _logger = logger;
        _yamlImageExtractors = yamlImageExtractors;
    }

    public List<ImagePath> HandleInput(string baseDirectory, IEnumerable<string> images,
        InputFilesToScan filesToScan)
    {
        try
        {
            // ?? starts discovery only on null. An empty list from the caller means no Dockerfiles
            // are scanned; it does not trigger a search of the directory.
            var dockerfiles = filesToScan.AnalyzedDockerfiles ??
                              _filesExtractor.ExtractDockerfilesPaths(baseDirectory);
            var dockerEnvFiles = filesToScan.AnalyzedSettingsFiles ??
                                 _filesExtractor.ExtractDockerfilesEnvPaths(baseDirectory);
            
            var dockerImages = _imageResolver.GetImageNamesAndPaths(baseDirectory, dockerfiles, images, dockerEnvFiles);

            // ToList on a null Compose or Helm list throws, and the catch below turns that into
            // ImageResolutionException.
            var yamlPathToImages = GetYamlImagesByRelativePath(baseDirectory, filesToScan.AnalyzeDockerComposeFiles.ToList(), filesToScan.AnalyzeHelmFiles.ToList());
            if (yamlPathToImages.Any())
            {
                dockerImages.AddRange(yamlPathToImages);
            }

            return dockerImages;
        }
        catch (Exception e)
        {
            _logger.Error("Could not handle input", e);
            throw new ImageResolutionException("Could not handle input. Error: " + e.Message);
        }
    }

    public async Task<ContainerResolution> HandleInputAndResolve(string scanId, string tenantId, string baseDirectory,
        IEnumerable<string> images, InputFilesToScan filesToScan)
    {
        try
        {
            // Without Syft the method returns an empty ContainerResolution and never extracts
            // images. Callers therefore see success with nothing resolved.
            if (!_syftImageResolver.IsSyftInstalled(baseDirectory))
            {
                _logger.Info("Syft is not installed. Containers Scan is skipped");
                return new();
            }
        
            var dockerImages = HandleInput(baseDirectory, images, filesToScan);
            
            return await _syftImageResolver.GetContainerResolutionFromBuiltImages(dockerImages, baseDirectory,
                scanId, tenantId);
        }
        catch (Exception e)
        {
            // Nothing is logged here; the caller logs. HandleInput already wraps its own errors,
            // so a failure there produces a message like "Could not handle input and resolve
            // packages. Error: Could not handle input. Error: <original>".
            throw new ImageResolutionException("Could not handle input and resolve packages. Error: " + e.Message);
        }
    }

    private List<ImagePath> GetYamlImagesByRelativePath(string baseDirectory, List<string> dockerComposeFiles, List<string> helmFiles)
    {
        try
        {
            // Returning early skips every extractor. If only one list has entries, the other
            // extractor still runs on an empty list.
            if (!dockerComposeFiles.Any() && !helmFiles.Any())
            {
                return new();
            }
            
            // Keys must match each extractor's Name exactly. An extractor with any other Name
            // raises KeyNotFoundException, and the catch below then returns an empty result for
            // all YAML files.
            var files = new Dictionary<string, IEnumerable<string>>()
            {
                ["helm"] = helmFiles,
                ["docker-compose"] = dockerComposeFiles
            };

            var yamlImages = new List<YamlImage>();

            foreach (var extractor in _yamlImageExtractors)
            {
                var imagesFromExtractor = extractor.ExtractImages(files[extractor.Name]);

                if (imagesFromExtractor.Any())
                {
                    yamlImages.AddRange(imagesFromExtractor);
                }
            }
            
            // Example: base /repo with location /repo/charts/app/values.yaml gives Path
            // charts/app/values.yaml.
            return yamlImages.Select(y => new ImagePath
            {
                Image = y.Image,
                Path = Path.GetRelativePath(baseDirectory, y.Location),
                ImageOrigin = y.ImageOrigin
            }).ToList();
        }
        catch (Exception e)
        {
            // Swallowing the error here lets HandleInput still return the Dockerfile images.
            _logger.Error("Could not extract yaml file images", e);
            return new();
        }
    }
}
