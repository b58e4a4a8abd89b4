/*
 * Newtonsoft.Json converter used only for ContainerResolutionResult. It accepts a JSON array in
 * place of an object by returning an empty result, and it matches property names regardless of
 * case. CanWrite is false, so serialization uses the default behavior and WriteJson is not called.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.ContainerScan;

public sealed class ContainerResolutionResultConverter: JsonConverter
{
    public override bool CanConvert(System.Type objectType)
    {
        return objectType == typeof(ContainerResolutionResult);
    }

    public override object ReadJson(JsonReader reader, System.Type objectType, object? existingValue, JsonSerializer serializer)
    {
        var item = JToken.Load(reader);
        // Starts with null image paths and layers. Each one stays null unless its property is
        // present in the JSON.
        var container = new ContainerResolutionResult(imagePaths: null, layers: null);
        // An array has no named fields, so it yields the empty result instead of reaching the
        // object cast below.
        if (item.Type == JTokenType.Array)
        {
            return container;
        }

        var jObject = (JObject)item;
        // The case-insensitive lookup reads "imagePaths", "ImagePaths" or any other casing.
        var imagePaths = jObject.GetValue(nameof(ContainerResolutionResult.ImagePaths), System.StringComparison.OrdinalIgnoreCase);
        var layers = jObject.GetValue(nameof(ContainerResolutionResult.Layers), System.StringComparison.OrdinalIgnoreCase);
                
        if (imagePaths is not null)
        {
            container.ImagePaths = imagePaths.ToObject<List<ResolvedDockerImage>>();
        }

        if (layers is not null)
        {
            container.Layers = layers.ToObject<IDictionary<string, ContainerLayer>>();
        }

        return container;
    }

    public override bool CanWrite => false;

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new System.NotSupportedException();
    }
}
