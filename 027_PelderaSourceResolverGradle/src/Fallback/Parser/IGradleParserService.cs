/*
 * Contract that turns build script text into a GradleNode tree.
 */
using Peldera.SourceResolver.Gradle.Fallback.Models;

namespace Peldera.SourceResolver.Gradle.Fallback.Parser;

public interface IGradleParserService
{
    GradleNode Parse(string fileContent);
}
