/*
 * Deserializes JSON with Newtonsoft.Json, either from a file read whole into memory or from a
 * string, and tells JSON objects apart from other JSON values.
 */
using Newtonsoft.Json;
using System.IO;

namespace Peldera.SourceResolver.PackageManagersDomain.Services;

public sealed class JsonParser : IJsonFileParser
{
    public T Parse<T>(string filePath)
    {
        using var file = new StreamReader(filePath);
        var content = file.ReadToEnd();
        return JsonConvert.DeserializeObject<T>(content);
    }

    public T ParseString<T>(string serializedObject) =>
        JsonConvert.DeserializeObject<T>(serializedObject);

    public bool IsJsonObject(string jsonString) =>
        Newtonsoft.Json.Linq.JToken.Parse(jsonString) is Newtonsoft.Json.Linq.JObject;
}
