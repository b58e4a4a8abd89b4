/*
 * A dependency tree node whose JSON form is an object keyed by node-id GUID strings, each value
 * being another node, for example {"<guid>": {"<guid>": {}}}. The converter builds nodes on read
 * and writes them back in the same keyed shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

[JsonConverter(typeof(DependencyPathObjectConverter))]
public sealed class DependencyPath
{
    [JsonConstructor]
    public DependencyPath()
    {
        Children = new Dictionary<Guid, DependencyPath>();
    }

    public Dictionary<Guid, DependencyPath> Children { get; set; }
}

public sealed class DependencyPathObjectConverter : CustomCreationConverter<DependencyPath>
{
    public override DependencyPath Create(Type objectType)
    {
        return new DependencyPath();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // The whole object is loaded first so its property names can be read as child keys.
        var token = JObject.Load(reader);

        var target = Create(objectType);

        foreach (var jsonProperty in token.Properties().ToList())
        {
            // Guid.Parse throws on a key that is not a GUID, and Dictionary.Add throws if two keys
            // parse to the same GUID. ToObject recurses through this converter for each level.
            target.Children.Add(Guid.Parse(jsonProperty.Name), jsonProperty.Value.ToObject<DependencyPath>());
        }

        return target;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        writer.WriteStartObject();
        // Properties other than Children would be written as named values; DependencyPath declares
        // only Children, so this loop writes nothing for it.
        var properties = value.GetType().GetProperties();
        foreach (var property in properties)
        {
            if (property.Name == nameof(DependencyPath.Children))
            {
                continue;
            }

            writer.WritePropertyName(property.Name);
            var dependencyPath = property.GetValue(value);
            serializer.Serialize(writer, dependencyPath);
        }

        foreach (var (nodeId, dependencyPath) in ((DependencyPath)value).Children)
        {
            writer.WritePropertyName(nodeId.ToString());
            serializer.Serialize(writer, dependencyPath);
        }

        writer.WriteEndObject();
    }

    public override bool CanWrite => true;
}
