/*
 * Declares gathering workspace files into a string dictionary from two directories and the
 * original file content.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.Yarn.Services;

public interface IWorkspacesCollector
{
    public Dictionary<string, string> CollectWorkspacesFiles(
        string workingDirectory,
        string currentDirectory,
        string originalFileContent);
}
