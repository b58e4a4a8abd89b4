/*
 * Wraps each image name from every compose file in a YamlImage, marked with the file path and
 * DockerCompose origin; the YAML reading is left to IDockerComposeFileExtractor. Files are handled
 * in input order and their images are appended in that order.
 */
using ImageResolver.Domain.Consts;
using ImageResolver.Domain.FileExtractors.DockerCompose;
using ImageResolver.Domain.Models;
using ImageResolver.Domain.Yaml;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.DockerCompose;

/// <summary>
/// Docker compose implementation of <see cref="IYamlImageExtractor"/>: the "image:" of each service.
/// </summary>
public class DockerComposeImageExtractor : IYamlImageExtractor
{
    private readonly IDockerComposeFileExtractor _fileExtractor;
    private readonly IExtendedLogger _logger;

    public DockerComposeImageExtractor(IDockerComposeFileExtractor fileExtractor, IExtendedLogger logger)
    {
        _fileExtractor = fileExtractor;
        _logger = logger;
    }

    /// <summary>
    /// Identifies this extractor as the docker-compose one.
    /// </summary>
    public string Name => "docker-compose";

    public List<YamlImage> ExtractImages(IEnumerable<string> composeFiles)
    {
        var images = new List<YamlImage>();
        foreach (var composeFile in composeFiles)
        {
            try
            {
                // AddRange enumerates the lazy Select inside the try, so errors raised while the
                // file is read are also caught below.
                images.AddRange(_fileExtractor.ExtractImages(composeFile).Select(image => new YamlImage
                {
                    Image = image,
                    Location = composeFile,
                    ImageOrigin = ImageOrigin.DockerCompose
                }));
            }
            catch (Exception e)
            {
                // A compose file that cannot be read is skipped; the others are still processed.
                _logger.Warning("Could not extract images from docker compose file", e, new { composeFile });
            }
        }

        return images;
    }
}
