using ImageResolver.Domain.Models;

namespace ImageResolver.Domain.Yaml;

/// <summary>
/// Extracts images from YAML files of one kind; <see cref="Name"/> says which ("helm",
/// "docker-compose").
/// </summary>
public interface IYamlImageExtractor
{
    string Name { get; }

    List<YamlImage> ExtractImages(IEnumerable<string> paths);
}
