/*
 * Parses a compose file as untyped YAML and returns the trimmed string "image" of each mapping
 * under "services".
 */
using YamlDotNet.Serialization;

namespace ImageResolver.Domain.FileExtractors.DockerCompose;

public class DockerComposeFileExtractor : IDockerComposeFileExtractor
{
    private const string ServicesKey = "services";
    private const string ImageKey = "image";

    public IEnumerable<string> ExtractImages(string composeFile)
    {
        // A root that is not a mapping, or a file without a "services" mapping, gives an empty
        // list. A missing file or invalid YAML throws to the caller.
        var compose = new Deserializer().Deserialize<object>(File.ReadAllText(composeFile)) as IDictionary<object, object>;
        if (compose == null || !compose.TryGetValue(ServicesKey, out var services) ||
            services is not IDictionary<object, object> servicesByName)
        {
            return Enumerable.Empty<string>();
        }

        // A service that is only built ("build:") has no image to pull.
        return servicesByName.Values
            .OfType<IDictionary<object, object>>()
            .Select(service => service.TryGetValue(ImageKey, out var image) ? image as string : null)
            .Where(image => !string.IsNullOrWhiteSpace(image))
            .Select(image => image.Trim())
            .ToList();
    }
}
