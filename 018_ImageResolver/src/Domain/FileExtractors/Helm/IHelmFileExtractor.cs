namespace ImageResolver.Domain.FileExtractors.Helm;

public interface IHelmFileExtractor
{
    /// <summary>
    /// The YAML templates under the chart's "templates" folder.
    /// </summary>
    IEnumerable<string> SearchDeploymentFilesInTemplatesFolder(string chartDirectory, SearchOption searchOption);

    /// <summary>
    /// The values files of the chart matching the pattern ("values*.yaml").
    /// </summary>
    string[] GetValuesYamlFileForDeploymentFile(string chartDirectory, string pattern);
}
