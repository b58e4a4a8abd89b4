namespace ImageResolver.Domain.FileExtractors.Dockerfile;

public interface IDockerFileExtractor
{
    /// <summary>
    /// The base images of a Dockerfile's FROM instructions, with ARG values substituted; build
    /// arguments override the ARG defaults.
    /// </summary>
    IEnumerable<string> ExtractImages(string dockerfile, IReadOnlyDictionary<string, string> buildArgs);

    /// <summary>
    /// KEY=VALUE lines of a .env file.
    /// </summary>
    Dictionary<string, string> ReadBuildArgs(string envFile);
}
