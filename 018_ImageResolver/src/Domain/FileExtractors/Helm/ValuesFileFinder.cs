/*
 * Lists the values files matching a pattern directly in a chart folder, without subfolders.
 * "values.yaml" comes first and the rest follow in ordinal order. A missing folder gives an empty
 * array.
 */
namespace ImageResolver.Domain.FileExtractors.Helm;

public class ValuesFileFinder : IValuesFileFinder
{
    private const string DefaultValuesFileName = "values.yaml";

    /// <summary>
    /// Values files in the chart folder itself, the default "values.yaml" first.
    /// </summary>
    public string[] FindValuesFiles(string chartDirectory, string pattern)
    {
        if (!Directory.Exists(chartDirectory))
        {
            return Array.Empty<string>();
        }

        // The check for "values.yaml" is case-sensitive, so a file named "Values.yaml" is sorted
        // among the others.
        return Directory.GetFiles(chartDirectory, pattern, SearchOption.TopDirectoryOnly)
            .OrderBy(f => Path.GetFileName(f) == DefaultValuesFileName ? 0 : 1)
            .ThenBy(f => f, StringComparer.Ordinal)
            .ToArray();
    }
}
