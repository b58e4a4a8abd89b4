/*
 * Generates fallback files from sbt command output and later removes them from given folders.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Sbt.Services;

public interface ISbtFallbackService
{
    Task<IEnumerable<string>> GenerateFallbackFiles(string commandOutput);
    void RemoveFallbackFiles(IEnumerable<string> folders);
}
