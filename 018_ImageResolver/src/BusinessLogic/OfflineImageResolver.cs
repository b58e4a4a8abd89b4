/*
 * Lists the images a scan should consider, without pulling or building anything. It takes the base
 * images the extractor reads from each Dockerfile, then the user's image names. Each Dockerfile
 * gets build arguments merged from the env files in its folder and the folders above it. A
 * Dockerfile whose extraction throws is logged and skipped.
 */
using ImageResolver.Domain.Consts;
using ImageResolver.Domain.FileExtractors.Dockerfile;
using ImageResolver.Domain.Models;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.BusinessLogic;

public class OfflineImageResolver : IOfflineImageResolver
{
    private readonly IDockerFileExtractor _dockerFileExtractor;
    private readonly IExtendedLogger _logger;

    public OfflineImageResolver(IDockerFileExtractor dockerFileExtractor, IExtendedLogger logger)
    {
        _dockerFileExtractor = dockerFileExtractor;
        _logger = logger;
    }

    public List<ImagePath> GetImageNamesAndPaths(string baseDirectory, IEnumerable<string> dockerfiles,
        IEnumerable<string> images, IEnumerable<string> dockerEnvFiles)
    {
        // The env file paths are made absolute once, so the prefix test in GetBuildArgs compares
        // absolute paths with absolute paths.
        var envFiles = dockerEnvFiles.Select(f => Path.GetFullPath(Path.Combine(baseDirectory, f))).ToList();
        var result = new List<ImagePath>();

        foreach (var dockerfile in dockerfiles)
        {
            var dockerfilePath = Path.GetFullPath(Path.Combine(baseDirectory, dockerfile));
            try
            {
                var buildArgs = GetBuildArgs(dockerfilePath, envFiles);
                // The path is stored relative to baseDirectory.
                result.AddRange(_dockerFileExtractor.ExtractImages(dockerfilePath, buildArgs).Select(image => new ImagePath
                {
                    Image = image,
                    Path = Path.GetRelativePath(baseDirectory, dockerfilePath),
                    ImageOrigin = ImageOrigin.Dockerfile
                }));
            }
            catch (Exception e)
            {
                // One unreadable Dockerfile does not stop the others.
                _logger.Warning("Could not extract images from Dockerfile", e, new { dockerfile });
            }
        }

        // A null image list counts as empty; blank names are dropped, and the rest are trimmed and
        // get an empty path.
        result.AddRange((images ?? Enumerable.Empty<string>())
            .Where(image => !string.IsNullOrWhiteSpace(image))
            .Select(image => new ImagePath { Image = image.Trim(), Path = string.Empty, ImageOrigin = ImageOrigin.UserInput }));

        return result;
    }

    /// <summary>
    /// The env files in the Dockerfile's folder and in the folders above it apply; a nearer file
    /// overrides a farther one.
    /// </summary>
    private IReadOnlyDictionary<string, string> GetBuildArgs(string dockerfilePath, List<string> envFiles)
    {
        // The appended separator stops a sibling folder such as /app2 from matching /app as a
        // prefix.
        var dockerfileDirectory = Path.GetDirectoryName(dockerfilePath) + Path.DirectorySeparatorChar;
        var buildArgs = new Dictionary<string, string>();

        // Shorter paths (farther folders) come first, so nearer files overwrite shared names.
        // Example: /a/.env sets X=1 and /a/b/.env sets X=2; a Dockerfile in /a/b gets X=2.
        foreach (var envFile in envFiles
                     .Where(f => dockerfileDirectory.StartsWith(Path.GetDirectoryName(f) + Path.DirectorySeparatorChar))
                     .OrderBy(f => f.Length))
        {
            foreach (var (name, value) in _dockerFileExtractor.ReadBuildArgs(envFile))
            {
                buildArgs[name] = value;
            }
        }

        return buildArgs;
    }
}
