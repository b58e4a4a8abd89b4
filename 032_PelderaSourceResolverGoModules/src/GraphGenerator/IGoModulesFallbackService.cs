/*
 * Contract for rewriting a Go manifest and fetching its requirements one by one.
 */
using JetBrains.Annotations;

namespace Peldera.SourceResolver.GoModules.GraphGenerator;

[PublicAPI]
public interface IGoModulesFallbackService
{
    Task ApplyFallbackSystem(string manifestFilePath, string originalFileContent);
}
