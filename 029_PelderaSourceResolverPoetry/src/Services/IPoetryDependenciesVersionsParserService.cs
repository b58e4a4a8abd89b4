/*
 * Declares parsing of a dependency-versions text into a dictionary of string keys and values.
 */
namespace Peldera.SourceResolver.Poetry.Services;

public interface IPoetryDependenciesVersionsParserService
{
    IDictionary<string, string> ParseDependenciesVersions(string dependenciesVersions);
}
