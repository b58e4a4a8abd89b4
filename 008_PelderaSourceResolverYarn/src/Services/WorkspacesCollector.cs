/*
 * Finds the package.json manifests of a Yarn project's workspaces. The root manifest text is
 * searched with a regex for the "workspaces" array, and each entry becomes a glob ending in
 * /package.json. A globbing Matcher runs each glob against the working directory. Every matched
 * file that exists and has non-blank content is stored with its text. The key is the match joined
 * to the caller's current directory, with separators normalized for the OS. Patterns with no
 * matches are logged and skipped.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Microsoft.Extensions.FileSystemGlobbing;
using Microsoft.Extensions.FileSystemGlobbing.Abstractions;
using DirectoryInfoWrapper = Microsoft.Extensions.FileSystemGlobbing.Abstractions.DirectoryInfoWrapper;

namespace Peldera.SourceResolver.Yarn.Services;

public sealed class WorkspacesCollector : IWorkspacesCollector
{
    /// <summary>
    /// Only the array form matches. The capture runs up to the first closing bracket, so a
    /// "workspaces" value that is an object produces no match and therefore no workspaces.
    /// </summary>
    private const string WorkspacesRegex = "\"workspaces\"\\s*:\\s*\\[(?<workspaces>[^\\]]*)]";

    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly IOperatingSystemProvider _operatingSystemProvider;

    public WorkspacesCollector(IExtendedLogger logger, IFileSystem fileSystem, IOperatingSystemProvider operatingSystemProvider)
    {
        _fileSystem = fileSystem;
        _operatingSystemProvider = operatingSystemProvider;
        _logger = logger;
    }

    public Dictionary<string, string> CollectWorkspacesFiles(string workingDirectory, string currentDirectory, string originalFileContent)
    {
        var workspacesFiles = new Dictionary<string, string>();
        var workspaces = GetWorkspaces(originalFileContent);

        // The matcher runs relative to this directory, so each match Path is relative to
        // workingDirectory.
        var directoryInfo = new DirectoryInfoWrapper(new DirectoryInfo(workingDirectory));
        foreach (var workspace in workspaces)
        {
            var workspacePattern = GetWorkspacePattern(workspace);

            // A fresh Matcher per entry lets a pattern with no matches be reported on its own.
            var matcher = new Matcher();
            matcher.AddInclude(workspacePattern);

            var result = matcher.Execute(directoryInfo);

            if (!result.HasMatches)
            {
                _logger.Warning($"Could not find workspace: {workspace}");
                continue;
            }

            GetWorkspacesPackageJson(workingDirectory, currentDirectory, result.Files, workspacesFiles);
        }

        return workspacesFiles;
    }

    private void GetWorkspacesPackageJson(string workingDirectory, string currentDirectory, IEnumerable<FilePatternMatch> matchedFiles, IDictionary<string, string> workspacesFiles)
    {
        foreach (var matchedFile in matchedFiles)
        {
            // A bare "package.json" match is the root manifest itself. This returns rather than
            // continues, so any later matches of the same pattern are not stored either.
            if (matchedFile.Path == "package.json")
            {
                _logger.Warning("The workspace is referencing the same manifest file.");
                return;
            }

            var fullFilePath = _fileSystem.Path.Combine(workingDirectory, matchedFile.Path);

            if (!_fileSystem.File.Exists(fullFilePath))
            {
                continue;
            }

            // Files that vanished or read as blank are skipped without a warning.
            var content = _fileSystem.ReadFile(fullFilePath, _logger);

            if (string.IsNullOrWhiteSpace(content))
            {
                continue;
            }

            // Windows keys use backslashes and other systems use forward slashes, whatever
            // separators the matcher returned.
            var formatedPath = _operatingSystemProvider.IsWindows()
                ? matchedFile.Path.Replace("/", "\\")
                : matchedFile.Path.Replace("\\", "/");

            // Overlapping patterns that match the same file keep a single entry for it.
            workspacesFiles[_fileSystem.Path.Combine(currentDirectory, formatedPath)] = content;
        }
    }

    private static IEnumerable<string> GetWorkspaces(string originalFileContent)
    {
        var workspacesList = new List<string>();

        var match = Regex.Match(originalFileContent, WorkspacesRegex);

        if (!match.Success)
        {
            return workspacesList;
        }

        var workspaces = match.Groups["workspaces"].Value.Replace("\"", string.Empty).Split(',');

        workspacesList.AddRange(workspaces.Select(workspace => workspace.Trim()));

        return workspacesList;
    }

    private static string GetWorkspacePattern(string workspace)
    {
        workspace = workspace.Replace("\\\\", "/").TrimEnd('/').Trim();
        return $"{workspace}/package.json";
    }
}
