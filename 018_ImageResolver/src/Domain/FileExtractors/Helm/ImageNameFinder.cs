/*
 * Reads "image:" values from a Helm template with a line regex rather than a YAML parser, so
 * templated lines that are not valid YAML are still found. Without a values file, only finished
 * names (no "{{") are kept, keyed "ImageFullName:0", "ImageFullName:1" and so on. With a values
 * file, that file is flattened into HelmValue entries with dotted "Values." paths, and every image
 * value, templates included, is returned keyed "image0", "image1" and so on.
 */
using System.Text.RegularExpressions;
using ImageResolver.Domain.Consts;
using ImageResolver.Helm.Contracts;
using YamlDotNet.Serialization;

namespace ImageResolver.Domain.FileExtractors.Helm;

public class ImageNameFinder : IImageNameFinder
{
    private const string ValuesRoot = "Values";
    /// <summary>
    /// Matches both "image: x" and list items "- image: x", one line at a time.
    /// </summary>
    private static readonly Regex ImageLineRegex = new(@"^\s*(?:-\s*)?image:\s*(?<value>.+?)\s*$", RegexOptions.Multiline);

    public (List<dynamic> images, dynamic helmChartValuesYaml) ExtractImagesFromDeployment(string deploymentFile, string valuesFile)
    {
        var imageValues = ImageLineRegex.Matches(File.ReadAllText(deploymentFile))
            .Select(m => StripQuotes(m.Groups["value"].Value))
            .Where(v => !string.IsNullOrWhiteSpace(v))
            .ToList();

        if (string.IsNullOrEmpty(valuesFile))
        {
            var finishedNames = imageValues.Where(v => !v.Contains("{{")).ToList();
            // Stays null when there are no finished names, so callers can tell "no image" apart
            // from an empty set.
            var namesByKey = finishedNames.Count == 0
                ? null
                : finishedNames.Select((v, i) => (Key: (object)$"{Constants.ImageFullName}:{i}", Value: (object)v))
                    .ToDictionary(p => p.Key, p => p.Value);
            return (new List<dynamic>(), namesByKey);
        }

        var values = new List<dynamic>();
        var valuesYaml = new Deserializer().Deserialize<object>(File.ReadAllText(valuesFile));
        // A mapping "image: {repository: nginx}" becomes the entry Values.image.repository =
        // "nginx".
        FlattenValues(valuesYaml, ValuesRoot, values);

        var imagesByKey = imageValues.Count == 0
            ? null
            : imageValues.Select((v, i) => (Key: $"image{i}", Value: v)).ToDictionary(p => p.Key, p => p.Value);
        return (values, imagesByKey);
    }

    /// <summary>
    /// Mappings recurse and extend the path; a YAML null is kept as an empty string. Sequences
    /// match no case and are skipped along with everything below them.
    /// </summary>
    private static void FlattenValues(object node, string path, List<dynamic> values)
    {
        switch (node)
        {
            case IDictionary<object, object> mapping:
                foreach (var (key, value) in mapping)
                {
                    FlattenValues(value, $"{path}.{key}", values);
                }

                break;
            case string scalar:
                values.Add(new HelmValue { Property = path, Value = scalar });
                break;
            case null:
                values.Add(new HelmValue { Property = path, Value = string.Empty });
                break;
        }
    }

    private static string StripQuotes(string value)
    {
        // A trailing YAML comment is dropped unless it sits inside a template.
        var commentIndex = value.IndexOf(" #", StringComparison.Ordinal);
        if (commentIndex >= 0 && !value[commentIndex..].Contains("}}"))
        {
            value = value[..commentIndex].TrimEnd();
        }

        // Quotes are removed only when the first and last characters are the same quote.
        if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[^1] == value[0])
        {
            value = value[1..^1];
        }

        return value.Trim();
    }
}
