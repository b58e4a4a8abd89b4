using System.Text.RegularExpressions;

namespace ImageResolver.Domain.FileExtractors.FilesExtractor;

/// <summary>
/// Finds the container files of a project folder; all paths returned are full paths.
/// </summary>
public interface IFilesExtractor
{
    IEnumerable<string> ExtractDockerfilesPaths(string baseDirectory);

    /// <summary>
    /// The ".env" and ".env_cxsca-container-build-args" files holding Dockerfile build arguments.
    /// </summary>
    IEnumerable<string> ExtractDockerfilesEnvPaths(string baseDirectory);

    IEnumerable<string> ExtractDockerComposeFilesPaths(string baseDirectory, List<Regex> excludePatterns);

    /// <summary>
    /// The Helm chart folders (holding a Chart.yaml) whose templates are read.
    /// </summary>
    IEnumerable<string> ExtractHelmTemplateFilePaths(string baseDirectory, List<Regex> excludePatterns);
}
