namespace ImageResolver.Domain.FileExtractors.DockerCompose;

public interface IDockerComposeFileExtractor
{
    /// <summary>
    /// The "image:" values of the services of a compose file.
    /// </summary>
    IEnumerable<string> ExtractImages(string composeFile);
}
