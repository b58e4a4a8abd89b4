/*
 * Typed JSON parsing from a file or a string, plus a check for a JSON object.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Services;

public interface IJsonFileParser
{
    T Parse<T>(string filePath);
    T ParseString<T>(string serializedObject);
    bool IsJsonObject(string jsonString);
}
