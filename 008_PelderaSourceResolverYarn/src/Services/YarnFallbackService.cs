/*
 * Installs dependencies one package at a time. It clears the yarn cache, empties the dependencies
 * and devDependencies objects in the root and workspace package.json files, and chooses a
 * registry. It then asks the command executor to add each package separately, working from the
 * original manifest text. The original contents are written back in a finally block, and
 * exceptions are logged rather than rethrown. The result maps each manifest path to the packages
 * that failed, and may be empty if a step threw before it was filled.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.Extensions;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using System.IO.Abstractions;
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Yarn.Services;

/// <inheritdoc />
public sealed class YarnFallbackService(
    IYarnCommandExecutor yarnCommandExecutor,
    IExtendedLogger logger,
    IFileSystem fileSystem,
    IRestClient restClient,
    ICancellationTokenProvider cancellationTokenProvider)
    : IYarnFallbackService
{
    /// <summary>
    /// Each pattern matches its key and the text up to the first closing brace, and Regex.Replace
    /// swaps every such match; "dependencies" does not match inside "devDependencies" because of
    /// the leading quote and lowercase d.
    /// </summary>
    const string DependenciesRegex = "\"dependencies\"\\s*:\\s*{[^}]*}";
    const string DevDependenciesRegex = "\"devDependencies\"\\s*:\\s*{[^}]*}";

    readonly IYarnCommandExecutor _yarnCommandExecutor = yarnCommandExecutor;
    readonly IExtendedLogger _logger = logger;
    readonly IFileSystem _fileSystem = fileSystem;
    readonly IRestClient _restClient = restClient;
    readonly CancellationToken _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();

    /// <inheritdoc />
    public async Task<IDictionary<string, IEnumerable<MissingPackage>>> ApplyFallbackSystem(
        string workingDirectory,
        string packageJsonFilePath,
        IDictionary<string, string> workspacesFiles,
        bool ignoreDevDependencies = false)
    {
        // Read before the try block, so the finally block has the original text to restore.
        string originalFileContent = await _fileSystem.ReadFileAsync(packageJsonFilePath, _logger, _cancellationToken);
        var failedToInstall = new Dictionary<string, IEnumerable<MissingPackage>>();

        try
        {
            await _yarnCommandExecutor.CleanYarnCache(workingDirectory);

            CleanDependencies(workingDirectory, packageJsonFilePath, originalFileContent, workspacesFiles);

            string yarnRegistry = await _yarnCommandExecutor.GetYarnRegistryInUse(workingDirectory);
            // The public default registry is used only when a configured registry is known and
            // unreachable. Yarn's registry is checked first, then npm's: an unreachable yarn
            // registry switches straight to the default, while empty output from both keeps the
            // project's registry.
            bool useDefaultRegistry = !string.IsNullOrEmpty(yarnRegistry) &&
                                      await _restClient.UrlIsUnreachable(yarnRegistry);

            if (!useDefaultRegistry)
            {
                string npmRegistry = await _yarnCommandExecutor.GetNpmRegistryInUse(workingDirectory);
                useDefaultRegistry = !string.IsNullOrEmpty(npmRegistry) && await _restClient.UrlIsUnreachable(npmRegistry);
            }

            // Installs are driven by the original texts, not the emptied files, so every declared
            // package is tried.
            var failedMain = await _yarnCommandExecutor.InstallMainFileDependencies(workingDirectory, originalFileContent, ignoreDevDependencies, useDefaultRegistry);
            var failedWorkspaces = await _yarnCommandExecutor.InstallWorkspacesFilesDependencies(workingDirectory, workspacesFiles, ignoreDevDependencies, useDefaultRegistry);

            // The root manifest is keyed by its given path and workspaces by their relative keys.
            failedToInstall.Add(packageJsonFilePath, failedMain);
            failedToInstall.AddRange(failedWorkspaces);
        }
        catch (Exception exception)
        {
            _logger.Warning(exception.Message, exception);
        }
        finally
        {
            // Workspace keys are resolved to absolute paths again so the restored text lands in
            // the file that was cleaned.
            RestoreFiles(
                packageJsonFilePath,
                originalFileContent,
                workspacesFiles.ToDictionary(file => ResolveWorkspaceFilePath(workingDirectory, file.Key), file => file.Value));
        }

        return failedToInstall;
    }

    void CleanDependencies(
        string workingDirectory,
        string packageJsonFilePath,
        string originalFileContent,
        IDictionary<string, string> workspacesFiles)
    {
        CleanPackageDependencies(packageJsonFilePath, originalFileContent);

        foreach (var (workspaceFile, fileContent) in workspacesFiles)
        {
            // Workspace files are resolved against the scan root, the same way as when they are
            // restored.
            var path = ResolveWorkspaceFilePath(workingDirectory, workspaceFile);

            CleanPackageDependencies(path, fileContent);
        }
    }

    /// <summary>
    /// Keys are relative to the scan root, which is the working directory or one of its parents.
    /// </summary>
    string ResolveWorkspaceFilePath(string workingDirectory, string workspaceFile)
    {
        // Walks from the working directory up through its parents. For example, /repo/app with
        // packages/ui/package.json tries /repo/app/packages/ui/package.json, then
        // /repo/packages/ui/package.json, and stops once GetDirectoryName returns null or empty
        // past the root.
        for (var root = workingDirectory; !string.IsNullOrEmpty(root); root = _fileSystem.Path.GetDirectoryName(root))
        {
            var path = _fileSystem.Path.Combine(root, workspaceFile);
            if (_fileSystem.File.Exists(path))
            {
                return path;
            }
        }

        // When no candidate exists, the path relative to the working directory is used.
        return _fileSystem.Path.Combine(workingDirectory, workspaceFile);
    }

    void RestoreFiles(
        string packageJsonFilePath,
        string originalFileContent,
        IDictionary<string, string> workspacesFiles)
    {
        // Empty original content is not written back, which leaves whatever the clean step wrote.
        if (!string.IsNullOrEmpty(originalFileContent))
        {
            _fileSystem.WriteFile(packageJsonFilePath, originalFileContent);
        }

        foreach (var (path, fileContent) in workspacesFiles)
        {
            if (!string.IsNullOrEmpty(fileContent))
            {
                _fileSystem.WriteFile(path, fileContent);
            }
        }
    }

    void CleanPackageDependencies(string packageJsonFilePath, string fileContent)
    {
        fileContent = ReplaceJsonObject(DependenciesRegex, fileContent, @"""dependencies"": {}");
        fileContent = ReplaceJsonObject(DevDependenciesRegex, fileContent, @"""devDependencies"": {}");

        _logger.Info($"Cleaned dependencies partially as fallback on file '{packageJsonFilePath}'");

        // The file is rewritten even when neither pattern matched, and empty content is written as
        // is.
        _fileSystem.WriteFile(packageJsonFilePath, fileContent);
    }

    static string ReplaceJsonObject(string pattern, string fileContent, string replacement)
    {
        if (!string.IsNullOrEmpty(fileContent))
        {
            fileContent = Regex.Replace(fileContent, pattern, replacement);
        }

        return fileContent;
    }
}
