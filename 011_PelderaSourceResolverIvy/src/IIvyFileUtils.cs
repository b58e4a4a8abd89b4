/*
 * Declares file helpers that read a build file's original content and restore it, prepare a build
 * file against a manifest path, and create a disposable reports folder.
 */
using Peldera.SourceResolver.Infrastructure.Utils;

namespace Peldera.SourceResolver.Ivy;

public interface IIvyFileUtils
{
    Task<string> GetBuildFileOriginalContent(string workingDirectory, string buildFileRelativeFilePath);
    Task RestoreBuildFile(string baseDirectory, string buildFileRelativePath, string originalContent);
    Task PrepareBuildFile(string workingDirectory, string buildFileRelativeFilePath, string manifestFileRelativeFilePath);

    DisposableFolder CreateIvyReportsDisposableFolder(string ivyReportsFolderDir);
}
