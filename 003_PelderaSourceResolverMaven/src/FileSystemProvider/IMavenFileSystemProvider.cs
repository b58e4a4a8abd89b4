/*
 * Contract for locating the dependency tree output file in a working directory.
 */
namespace Peldera.SourceResolver.Maven.FileSystemProvider;

internal interface IMavenFileSystemProvider
{
    string GetOutputFile(string workingDirectory);
}
