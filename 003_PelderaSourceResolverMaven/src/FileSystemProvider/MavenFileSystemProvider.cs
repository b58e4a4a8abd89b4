/*
 * Gives the dependency:tree output path by joining the working directory with the fixed
 * dependency_tree.txt name.
 */
using System.IO;

namespace Peldera.SourceResolver.Maven.FileSystemProvider;

internal sealed class MavenFileSystemProvider : IMavenFileSystemProvider
{
    public string GetOutputFile(string workingDirectory)
    {
        return Path.Combine(workingDirectory, Constants.MavenDependencyTreeOutputFile);
    }
}
