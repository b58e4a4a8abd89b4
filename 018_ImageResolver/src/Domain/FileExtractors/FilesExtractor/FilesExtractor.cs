/*
 * Walks the whole project folder once per call, matching file names only, and returns full paths
 * in ordinal order so results are stable between runs. Compose and Helm results are filtered by
 * the exclude patterns; Dockerfiles and their .env files are not. Helm results are chart folders
 * rather than files.
 */
using System.Text.RegularExpressions;

namespace ImageResolver.Domain.FileExtractors.FilesExtractor;

public class FilesExtractor : IFilesExtractor
{
    /// <summary>
    /// Any name starting with "dockerfile" in any case matches, such as "Dockerfile.prod" or
    /// "dockerfile-dev".
    /// </summary>
    private const string DockerfilePrefix = "dockerfile";
    private const string HelmChartFileName = "Chart.yaml";
    /// <summary>
    /// Contains uses the default comparer here, so these names must match exactly and
    /// case-sensitively.
    /// </summary>
    private static readonly string[] DockerfileEnvFileNames = { ".env", ".env_cxsca-container-build-args" };
    /// <summary>
    /// Matches "compose.yml", "docker-compose.yaml" and "docker-compose.override.yml", but not
    /// "my-compose.yml".
    /// </summary>
    private static readonly Regex DockerComposeFileRegex =
        new(@"^(docker-)?compose([.-].*)?\.ya?ml$", RegexOptions.IgnoreCase);

    /// <summary>
    /// Recurses into every subfolder, skips unreadable folders, and does not follow reparse points
    /// such as symbolic links or junctions.
    /// </summary>
    private static readonly EnumerationOptions AllDirectories = new()
    {
        RecurseSubdirectories = true,
        IgnoreInaccessible = true,
        AttributesToSkip = FileAttributes.ReparsePoint
    };

    public IEnumerable<string> ExtractDockerfilesPaths(string baseDirectory)
    {
        return FindFiles(baseDirectory,
            name => name.StartsWith(DockerfilePrefix, StringComparison.OrdinalIgnoreCase));
    }

    public IEnumerable<string> ExtractDockerfilesEnvPaths(string baseDirectory)
    {
        return FindFiles(baseDirectory, name => DockerfileEnvFileNames.Contains(name));
    }

    public IEnumerable<string> ExtractDockerComposeFilesPaths(string baseDirectory, List<Regex> excludePatterns)
    {
        return FindFiles(baseDirectory, name => DockerComposeFileRegex.IsMatch(name))
            .Where(path => !IsExcluded(path, excludePatterns))
            .ToList();
    }

    public IEnumerable<string> ExtractHelmTemplateFilePaths(string baseDirectory, List<Regex> excludePatterns)
    {
        // "Chart.yaml" must match exactly, including case. Each match is replaced by its folder.
        return FindFiles(baseDirectory, name => name == HelmChartFileName)
            .Where(path => !IsExcluded(path, excludePatterns))
            .Select(Path.GetDirectoryName)
            .ToList();
    }

    private static List<string> FindFiles(string baseDirectory, Func<string, bool> isMatchingName)
    {
        return Directory.EnumerateFiles(baseDirectory, "*", AllDirectories)
            .Where(path => isMatchingName(Path.GetFileName(path)))
            .OrderBy(path => path, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// Same rule as the scan's exclusions: a pattern matches the full path or the file name.
    /// </summary>
    private static bool IsExcluded(string path, List<Regex> excludePatterns)
    {
        // A null pattern list excludes nothing. A pattern matching either the full path or just
        // the file name excludes the file.
        return excludePatterns != null &&
               excludePatterns.Any(r => r.IsMatch(path) || r.IsMatch(Path.GetFileName(path)));
    }
}
