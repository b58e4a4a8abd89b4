/*
 * Contract for a single text transformation applied to file content.
 */
namespace Peldera.SourceResolver.Gradle.PreProcessors;

public interface IPreProcessor
{
    string PreProcess(string fileContent);
}
