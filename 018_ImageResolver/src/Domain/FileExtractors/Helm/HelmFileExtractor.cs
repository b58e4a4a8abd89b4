/*
 * Lists a chart's template YAML files and leaves values-file lookup to IValuesFileFinder. A chart
 * without a "templates" folder yields no templates.
 */
namespace ImageResolver.Domain.FileExtractors.Helm;

public class HelmFileExtractor : IHelmFileExtractor
{
    private const string TemplatesFolderName = "templates";

    private readonly IValuesFileFinder _valuesFileFinder;

    public HelmFileExtractor(IValuesFileFinder valuesFileFinder)
    {
        _valuesFileFinder = valuesFileFinder;
    }

    public IEnumerable<string> SearchDeploymentFilesInTemplatesFolder(string chartDirectory, SearchOption searchOption)
    {
        var templatesDirectory = Path.Combine(chartDirectory, TemplatesFolderName);
        if (!Directory.Exists(templatesDirectory))
        {
            return Enumerable.Empty<string>();
        }

        // Extensions are checked case-insensitively. searchOption decides whether subfolders of
        // templates are included, and the ordinal sort keeps the order stable.
        return Directory.EnumerateFiles(templatesDirectory, "*.*", searchOption)
            .Where(f => f.EndsWith(".yaml", StringComparison.OrdinalIgnoreCase) ||
                        f.EndsWith(".yml", StringComparison.OrdinalIgnoreCase))
            .OrderBy(f => f, StringComparer.Ordinal)
            .ToList();
    }

    public string[] GetValuesYamlFileForDeploymentFile(string chartDirectory, string pattern)
    {
        return _valuesFileFinder.FindValuesFiles(chartDirectory, pattern);
    }
}
