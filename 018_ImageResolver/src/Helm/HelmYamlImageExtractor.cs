/*
 * Finds container image names in Helm charts by pairing each deployment template with the chart's
 * values*.yaml files. ExtractImages walks every template directory, and for each deployment file
 * GetImagesFromDeploymentFiles asks the image name finder for the template's image references and
 * the matching values. It then resolves them into one per-file dictionary of image properties,
 * which ImageBuilder turns into ImageInfo objects. Templated strings such as {{ .Values.image.tag
 * }} are rewritten by SanitizeImageName, FindImageTag and BuildImageName, while mapping-shaped
 * values are matched key by key in CheckKeysWithValueContainingString. Failures are logged as
 * warnings and yield fewer or no images instead of exceptions.
 */
using System.Text.RegularExpressions;
using ImageResolver.Domain;
using ImageResolver.Domain.FileExtractors.Helm;
using ImageResolver.Domain.Models;
using ImageResolver.Domain.Yaml;
using YamlDotNet.Serialization;
using Peldera.Logging.Abstractions.Interfaces;
using ImageResolver.Domain.Consts;
using Constants = ImageResolver.Domain.Consts.Constants;
using ImageResolver.Helm.Contracts;
using YamlDotNet.Core;

namespace ImageResolver.Helm;

/// <summary>
/// Helm implementation of the <see cref="IYamlImageExtractor"/> interface
/// </summary>
public class HelmYamlImageExtractor : IYamlImageExtractor
{
    /// <summary>
    /// Supplies the deployment files under a templates folder and the values files that go with
    /// them.
    /// </summary>
    private readonly IHelmFileExtractor _fileExtractor;
    private readonly IExtendedLogger _logger;
    /// <summary>
    /// Parses a deployment and values file pair into the image references found in the template
    /// plus the values they point at.
    /// </summary>
    private readonly IImageNameFinder _imageNameFinder;

    /// <summary>
    /// Initializes a new instance of the <see cref="HelmYamlImageExtractor"/> class.
    /// </summary>
    /// <param name="fileExtractor">An reference to the <see cref="IHelmFileExtractor"/></param>
    /// <param name="logger">An reference to the <see cref="IExtendedLogger"/></param>
    /// <param name="imageNameFinder">An reference to the <see cref="IImageNameFinder"/> that helps to extract the <see cref="ImageInfo"/> obj</param>
    public HelmYamlImageExtractor(IHelmFileExtractor fileExtractor, IExtendedLogger logger, IImageNameFinder imageNameFinder)
    {
        _fileExtractor = fileExtractor;
        _logger = logger;
        _imageNameFinder = imageNameFinder;
    }

    /// <summary>
    /// The name of this helm extractor 
    /// </summary>
    public string Name => "helm";

    /// <summary>
    /// Extract all images from the helm dirs
    /// </summary>
    /// <returns>A list of all images name</returns>
    public List<YamlImage> ExtractImages(IEnumerable<string> templateDirectories)
    {
        try
        {
            var imageInfoResult = new List<ImageInfo>();

            foreach (var templateDirectory in templateDirectories)
            {
                // Recursive search, so deployment files in nested folders under the template
                // directory are included.
                var yamlFiles = _fileExtractor.SearchDeploymentFilesInTemplatesFolder(templateDirectory, SearchOption.AllDirectories);
                foreach (var yamlFile in yamlFiles)
                {
                    try
                    {
                        // Looked up from the template directory, not the deployment file, so every
                        // deployment file in one directory is resolved against the same set of
                        // values files.
                        var valuesYamlFiles = _fileExtractor.GetValuesYamlFileForDeploymentFile(templateDirectory, "values*.yaml");

                        imageInfoResult.AddRange(GetImagesFromDeploymentFiles(valuesYamlFiles, yamlFile));
                    }
                    catch (Exception e)
                    {
                        // A failure here skips only this deployment file; the remaining files and
                        // directories are still processed.
                        _logger.Warning("Could not extract images from helm", e, new { deploymentFile = yamlFile });
                    }
                }
            }

            // Images from all files are merged, blank names are dropped and repeats collapse to
            // the first occurrence, which also removes the duplicates produced when the same
            // property dictionary is built more than once.
            return imageInfoResult
                .Select(YamlImage.CreateFromImageInfo)
                .Where(e => !string.IsNullOrWhiteSpace(e.Image))
                .DistinctBy(e => e.Image)
                .ToList();
        }
        catch (Exception e)
        {
            // Reached when something outside the per-file try fails, such as enumerating the
            // directories; the caller then gets an empty list.
            _logger.Warning("Could not extract images from helm directories", e, null);
            return new List<YamlImage>();
        }
    }

    /// <summary>
    /// foundImageProperties is shared across every values file and every entry below, so properties
    /// resolved from one values file stay visible while later ones are processed.
    /// </summary>
    private List<ImageInfo> GetImagesFromDeploymentFiles(string[] valuesYamlFiles, string deploymentFile)
    {
        var foundImageProperties = new Dictionary<string, string>();
        var imageInfoResult = new List<ImageInfo>();

        var allTagsFoundInValuesYaml = new List<object>();

        // With no values files the deployment file is read on its own; the loop below then does
        // nothing.
        if (!valuesYamlFiles.Any())
        {
            AddImagesFromDeploymentFile(deploymentFile, foundImageProperties);
            imageInfoResult.AddRange(ImageBuilder.BuildImageInfosFromYamlObject(foundImageProperties, deploymentFile, ImageOrigin.HelmChart));
        }

        foreach (var valuesYamlFile in valuesYamlFiles)
        {
            // Paths that no longer exist are skipped silently.
            if (File.Exists(valuesYamlFile))
            {
                var (images, helmChartValuesYaml) = _imageNameFinder.ExtractImagesFromDeployment(deploymentFile, valuesYamlFile);

                // A null values result means nothing could be resolved, and the file's image
                // references are not recorded either.
                if (helmChartValuesYaml != null)
                {
                    // This file's values are looked up first; earlier files only fill in what it
                    // leaves unset.
                    allTagsFoundInValuesYaml.InsertRange(0, images);

                    // A flat string-to-string map holds whole image strings, which may still
                    // contain templates to substitute.
                    if (helmChartValuesYaml as Dictionary<string, string> != null)
                    {
                        imageInfoResult.AddRange(AddImagesFromStringValues(helmChartValuesYaml, allTagsFoundInValuesYaml, foundImageProperties, deploymentFile));
                    }
                    else
                    {
                        foreach (var imageObject in helmChartValuesYaml)
                        {
                            if (imageObject is IDictionary<object, object> dictionaryFromYaml)
                            {
                                // When the entry has no "image" key the variable stays null, and
                                // the whole entry is treated as the image object.
                                dictionaryFromYaml.TryGetValue("image", out var deploymentImagesValuesFromYaml);

                                AddImagesFromYamlImageObject(images, deploymentImagesValuesFromYaml ?? imageObject, foundImageProperties, deploymentFile);

                                // Built from the cumulative dictionary after each entry, so
                                // earlier images are emitted again; ExtractImages removes the
                                // repeats.
                                imageInfoResult.AddRange(ImageBuilder.BuildImageInfosFromYamlObject(foundImageProperties, deploymentFile, ImageOrigin.HelmChart));
                            }
                        }
                    }
                }
            }
        }

        return imageInfoResult;
    }

    private void AddImagesFromDeploymentFile(string deploymentFile, Dictionary<string, string> foundImageProperties)
    {
        // An empty values path asks only for what the deployment file itself contains.
        var images = _imageNameFinder.ExtractImagesFromDeployment(deploymentFile, string.Empty);
        if (images.helmChartValuesYaml == null)
            return;

        var imageValues = images.helmChartValuesYaml;
        if (imageValues is string imageValuesString)
        {
            // Only a string with neither brace pair counts as a literal image name; a templated
            // string falls through and adds nothing.
            if (!imageValuesString.Contains("{{") && !imageValuesString.Contains("}}"))
            {
                foundImageProperties.TryAdd(Constants.ImageFullName, imageValues);

                return;
            }
        }
        else
        {
            // Empty search strings send every entry through the copy-all branch, so each key is
            // kept with its string value or an empty string.
            Dictionary<string, string> replacedValues = CheckKeysWithValueContainingString(imageValues, "", "");
            foreach (var replacedValue in replacedValues)
            {
                // TryAdd keeps the first value seen for a key.
                foundImageProperties.TryAdd(replacedValue.Key, replacedValue.Value);
            }
        }
    }

    private static void AddImagesFromYamlImageObject(List<dynamic> imagesForDeployment, dynamic deploymentImagesValuesFromYaml, Dictionary<string, string> foundImageProperties, string deploymentFile)
    {
        if (deploymentImagesValuesFromYaml is string)
        {
            // The string is wrapped as a one-entry map so the templated-string path can resolve
            // it; only its additions to foundImageProperties are kept here.
            // CheckKeysWithValueContainingString returns nothing for a string, so the loop below
            // adds nothing in this case.
            AddImagesFromStringValues(new Dictionary<object, object>() { ["imageName"] = deploymentImagesValuesFromYaml }, imagesForDeployment, foundImageProperties, deploymentFile);
        }

        foreach (var item in imagesForDeployment)
        {
            Dictionary<string, string> replacedValues = CheckKeysWithValueContainingString(deploymentImagesValuesFromYaml, item.Property, item.Value);

            foreach (var replacedValue in replacedValues)
            {
                // A non-empty new value replaces an existing one. Otherwise an existing non-blank
                // value is kept, and the new, possibly empty, value is stored only when nothing
                // usable is there yet.
                if (foundImageProperties.ContainsKey(replacedValue.Key) && !string.IsNullOrEmpty(replacedValue.Value))
                {
                    foundImageProperties[replacedValue.Key] = replacedValue.Value;
                }
                else
                {
                    var img = foundImageProperties.FirstOrDefault(e => e.Key == replacedValue.Key);
                    foundImageProperties[replacedValue.Key] = !string.IsNullOrWhiteSpace(img.Value) ? img.Value : replacedValue.Value;
                }
            }
        }
    }

    private static List<ImageInfo> AddImagesFromStringValues(dynamic deploymentImagesValuesFromYaml, List<dynamic> allTagsFoundInValuesYaml, Dictionary<string, string> foundImageProperties, string deploymentFile)
    {
        var imageInfos = new List<ImageInfo>();

        foreach (var item in deploymentImagesValuesFromYaml.Values)
        {
            // Example: "{{ .Values.image.repository }}:{{ .Values.image.tag }}" sanitizes to
            // "{{Values.image.repository}}:{{Values.image.tag}}". If tags exist with Property
            // Values.image.repository = nginx and Values.image.tag = 1.25, the two replacements
            // give "nginx:1.25".
            if (item.Contains("{{") && item.Contains("}}"))
            {
                var imageValue = SanitizeImageName(item);
                var resolvedValue = string.Empty;
                // Matches come from the sanitized text, while each replacement works on the
                // lowercased, brace-free copy; the text outside substituted values therefore ends
                // up lowercase.
                var matches = Regex.Matches(imageValue, @"\{\{([^}]+)\}\}");

                foreach (var match in matches)
                {
                    var matchValue = FindImageTag(allTagsFoundInValuesYaml, match);

                    if (matchValue != null)
                    {
                        var regex = new Regex(Regex.Escape(matchValue.Property.ToLower()), RegexOptions.IgnoreCase);

                        // Replaces only the first occurrence of the property path, so a path
                        // repeated in the string is substituted once per match.
                        imageValue = regex.Replace(imageValue.ToLower().Replace("{{", "").Replace("}}", ""), matchValue.Value.Trim(), 1);
                        resolvedValue = imageValue.Replace(" ", string.Empty).Trim();
                    }
                }

                var imageName = BuildImageName(resolvedValue);
                if (!string.IsNullOrWhiteSpace(imageName))
                {
                    // A random suffix lets several templated images coexist in the dictionary,
                    // whereas the plain "ImageFullName" key below keeps only the first literal
                    // string.
                    foundImageProperties.TryAdd($"ImageFullName:{Guid.NewGuid()}", imageName);
                }
            }
            else
            {
                foundImageProperties.TryAdd("ImageFullName", item);
            }

            // Called after every value, with everything accumulated so far.
            imageInfos.AddRange(ImageBuilder.BuildImageInfosForMultipleImageStrings(foundImageProperties, deploymentFile, ImageOrigin.HelmChart));
        }

        return imageInfos;
    }

    private static dynamic SanitizeImageName(dynamic imageName)
    {
        var pattern = @"\{\{if.*?\}\}";
        // Conditional blocks are removed before spaces are stripped, so only the spaceless form
        // "{{if" is matched.
        var result = Regex.Replace(imageName, pattern, "");

        // Stripping spaces and turning "{{." into "{{" lets the template paths line up with the
        // tag properties.
        result = result.Replace("{{end}}", string.Empty).Trim('\\', '"').Replace(" ", "").Replace("{{.", "{{");

        int pipeIndex = result.IndexOf('|');
        if (pipeIndex != -1)
        {
            // Cuts everything from the first pipe up to its closing braces. Example:
            // "{{Values.image.tag|default\"x\"}}" becomes "{{Values.image.tag}}". Later pipes
            // stay.
            int endIndex = result.IndexOf("}}", pipeIndex);
            if (endIndex != -1)
            {
                result = result.Remove(pipeIndex, endIndex - pipeIndex);
            }
        }

        return result;
    }

    private static object FindImageTag(List<dynamic> allTagsFoundInValuesYaml, Match match)
    {
        var extractedText = match.Groups[1].Value.Trim().Replace("{{", "").Replace("}}", "").TrimStart('.');
        // Drops any prefix before ".Values". Example: "$.Values.image.tag" becomes
        // "Values.image.tag", while "Values.image.tag" has no leading dot and is left as is.
        var coreIndex = extractedText.IndexOf(".Values", StringComparison.InvariantCultureIgnoreCase);
        if (coreIndex >= 0)
        {
            extractedText = extractedText.Substring(coreIndex).TrimStart('.');
        }

        // Case-insensitive exact match on the property path; returns null when no tag matches, and
        // that match is then left unresolved.
        return allTagsFoundInValuesYaml.FirstOrDefault(e => extractedText.ToLower() == $"{e.Property.ToLower()}");
    }

    private static string BuildImageName(string resultName)
    {
        if (string.IsNullOrWhiteSpace(resultName))
        {
            return string.Empty;
        }

        // Splitting on ":" also counts a registry port, so "host:5000/app" is taken as already
        // tagged.
        resultName = resultName.Trim('/');

        var nameParts = resultName.Split(":", StringSplitOptions.None).ToList();
        switch (nameParts.Count)
        {
            // "nginx" becomes "nginx:latest", "nginx:" becomes "nginx:latest", and any tag
            // containing "default" is replaced, so "nginx:defaultTag" becomes "nginx:latest".
            // Three or more parts are returned unchanged.
            case 1:
                resultName += ":latest";
                break;
            case 2 when string.IsNullOrWhiteSpace(nameParts[1]):
                resultName += "latest";
                break;
            case 2 when nameParts[1].Contains("default"):
                resultName = nameParts[0] + ":latest";
                break;
            default:
                break;
        }

        return resultName;
    }

    private static Dictionary<string, string> CheckKeysWithValueContainingString(dynamic obj, string searchString, string value)
    {
        var result = new Dictionary<string, string>();

        if (obj is string)
        {
            return result;
        }

        foreach (var entry in obj)
        {
            object key = entry.Key;

            if (key is null)
            {
                continue;
            }

            // With a search path and tag value, string entries get the tag value when their key
            // occurs in the path's text or vice versa. Otherwise they keep their own value.
            if (!string.IsNullOrWhiteSpace(searchString) && !string.IsNullOrWhiteSpace(value))
            {
                object entryValue = entry.Value;

                if (entryValue is string)
                {
                    if (key.ToString().Contains(searchString))
                    {
                        result.Add(key.ToString(), value);
                        continue;
                    }

                    if (searchString.Contains(key.ToString()))
                    {
                        result.Add(key.ToString(), entry.Value);
                        continue;
                    }
                }
                else if (entryValue is null)
                {
                    // A null value gets an empty entry whether or not its key matches the search
                    // path.
                    if (!key.ToString().Contains(searchString))
                    {
                        result.Add(key.ToString(), string.Empty);
                        continue;
                    }
                }
                else if (entryValue is IDictionary<object, object> valueDictionary)
                {
                    // An unquoted "{{ .Values.x }}" is read by YAML as a mapping whose only key is
                    // itself a mapping, so the template path is the first key of that inner
                    // mapping.
                    var keys = valueDictionary.Keys.FirstOrDefault() as IDictionary<object, object>;

                    var val = keys?.Keys.FirstOrDefault()?.ToString() ?? string.Empty;
                    var foundPipeValue = val;

                    var pipeIndex = foundPipeValue.IndexOf('|');
                    if (pipeIndex != -1)
                    {
                        // Everything after a pipe is dropped, so "Values.image.tag | default"
                        // compares as "Values.image.tag".
                        foundPipeValue = foundPipeValue.Remove(pipeIndex);
                    }

                    if (foundPipeValue.ToLower().Contains(searchString.ToLower()))
                    {
                        // Only a matching template gets the tag value; a non-matching template
                        // entry is omitted entirely.
                        result.Add(entry.Key, value);
                    }

                    continue;
                }

                // Other value types, such as lists, are kept with an empty string; TryAdd leaves
                // any earlier entry for the key untouched.
                result.TryAdd(entry.Key, entry.Value is string ? entry.Value : string.Empty);
            }
            else
            {
                // With no search path, every non-null key is copied, with non-string values stored
                // as empty strings.
                result.Add(entry.Key, entry.Value is string ? entry.Value : string.Empty);
            }
        }

        return result;
    }
}
