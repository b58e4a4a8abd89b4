/*
 * Picks which concrete result version to build from JSON, and supports reading only.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

public sealed class DependencyResolutionResultConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => objectType == typeof(DependencyResolutionResult);

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        var item = JObject.Load(reader);
        // Any "DependenciesPath" property in any letter case selects V2, even one set to null,
        // since GetValue then returns a null token rather than C# null; for example
        // {"dependencies": []} becomes V1.
        var isV2 = item.GetValue("DependenciesPath", StringComparison.OrdinalIgnoreCase) != null;

        return isV2 ? new DependencyResolutionResultV2(item) : new DependencyResolutionResultV1(item);
    }

    public override bool CanWrite => false;

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}
