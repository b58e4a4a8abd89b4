/*
 * Makes a failed sbt run retryable by planting placeholder modules in the user's local ivy
 * repository under .ivy2/local. GenerateFallbackFiles parses the failed output for unresolved
 * module coordinates. For each one it fills the embedded ivy.xml template and writes it, together
 * with a placeholder jar, under organisation/module/revision. It returns the folders it created,
 * and the caller must pass them to RemoveFallbackFiles after the retry. Failures while writing or
 * deleting are logged instead of thrown, and the scan's cancellation token is passed to the reads
 * and writes.
 */
using Peldera.SourceResolver.Infrastructure.EmbeddedResources;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Sbt.Services;

public sealed class SbtFallbackService : ISbtFallbackService
{
    /// <summary>
    /// The Error forms read sbt's "Error downloading org:module:rev" lines; the Warn forms read
    /// ivy's "module not found: org#module;rev" lines.
    /// </summary>
    private const string ErrorModuleNotFoundRegex = @"Error\s*downloading\s*(?<dep>[^\n]*)";
    private const string ErrorModuleDataRegex = @"(?<organisation>.*):(?<module>.*):(?<revision>.*)";
    private const string WarnModuleNotFoundRegex = @"module\s*not\s*found:\s*(?<dep>[^\n]*)";
    /// <summary>
    /// For example, "org.x#lib;1.2" yields organisation "org.x", module "lib" and revision "1.2".
    /// </summary>
    private const string WarnModuleDataRegex = @"(?<organisation>.*)#(?<module>.*);(?<revision>.*)";
    private readonly IUserContext _userContext;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IEmbeddedResourceProvider _resourceProvider;
    private readonly CancellationToken _cancellationToken;

    public SbtFallbackService(
        IFileSystem fileSystem,
        IUserContextProvider userContextProvider,
        IExtendedLogger logger,
        ICancellationTokenProvider cancellationTokenProvider,
        IEmbeddedResourceProvider resourceProvider)
    {
        _fileSystem = fileSystem;
        _userContext = userContextProvider.GetUserContext();
        _logger = logger;
        _resourceProvider = resourceProvider;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task<IEnumerable<string>> GenerateFallbackFiles(string commandOutput)
    {
        // Warn-style lines are preferred; Error-style lines are read only when no Warn line
        // matched.
        var failedModules = GetFailedModules(commandOutput);
        // The template is read once per call and shared by all modules.
        var ivyTemplate = await ReadIvyDependencyTemplate();
        // Folders are created concurrently; skipped modules yield null and are filtered out. Only
        // the highest folder each placeholder created is returned, so removal deletes only what it
        // added.
        var createdFolders = await failedModules.Select(failedModule => CreateDependencyFolder(failedModule, ivyTemplate)).WhenAllAsync();
        return createdFolders.OfType<string>().ToList();
    }

    /// <summary>
    /// Each folder is deleted recursively. A failure on one folder is logged and the rest are still
    /// attempted.
    /// </summary>
    public void RemoveFallbackFiles(IEnumerable<string> depFolders)
    {
        foreach (var depFolder in depFolders)
        {
            try
            {
                _fileSystem.Directory.Delete(depFolder, true);
            }
            catch (Exception exception)
            {
                _logger.Warning("Failed to delete directory " + depFolder + " due to an error", exception);
            }
        }
    }

    /// <summary>
    /// If neither pattern matches, all three groups are empty, so depFolder is the repository root
    /// itself. IsInsideFolder then returns "." for that path, and the module is skipped.
    /// </summary>
    private async Task<string?> CreateDependencyFolder(string failedModule, string ivyTemplate)
    {
        var matchings = Regex.Match(failedModule, WarnModuleDataRegex, RegexOptions.IgnoreCase | RegexOptions.Multiline);
        if (!matchings.Success)
        {
            matchings = Regex.Match(failedModule, ErrorModuleDataRegex, RegexOptions.IgnoreCase | RegexOptions.Multiline);
        }

        var module = matchings.Groups["module"].Value;
        var revision = matchings.Groups["revision"].Value;
        var organization = matchings.Groups["organisation"].Value;
        // Plain string replacement of every occurrence of each placeholder in the template.
        var ivyFileContent = ivyTemplate.Replace("@module", module);
        ivyFileContent = ivyFileContent.Replace("@revision", revision);
        ivyFileContent = ivyFileContent.Replace("@organization", organization);
        var depFolder = GetOrganizationFolder(organization);
        var depInnerFolders = _fileSystem.Path.Combine(depFolder, module, revision);
        // Keeps both the organisation folder and the module/revision folders strictly inside the
        // repository. For example, organisation "../x" resolves to a relative path starting with
        // "..", so it is rejected.
        if (IsInsideFolder(GetLocalRepositoryFolder(), depFolder) is false ||
            IsInsideFolder(depFolder, depInnerFolders) is false)
        {
            _logger.Debug("Skipping placeholder for module " + failedModule + " outside of the local ivy repository");
            return null;
        }

        // The highest folder this placeholder creates is returned, so removal never deletes
        // modules or revisions that were already in the local repository. Write failures are
        // logged inside the helpers, so the folder is still returned and scheduled for removal.
        var moduleFolder = _fileSystem.Path.Combine(depFolder, module);
        // For example, if the organisation folder exists but the module folder does not, the
        // module folder is returned, and a later removal leaves other modules of that organisation
        // in place.
        var createdFolder = !_fileSystem.Directory.Exists(depFolder) ? depFolder
            : !_fileSystem.Directory.Exists(moduleFolder) ? moduleFolder
            : depInnerFolders;
        await WriteDependencyXmlFile(depInnerFolders, ivyFileContent);
        await WriteDependencyJarFile(depInnerFolders, module);
        return createdFolder;
    }

    private string GetOrganizationFolder(string organization) => 
        _fileSystem.Path.Combine(GetLocalRepositoryFolder(), organization);

    /// <summary>
    /// The local ivy repository is taken as the user file path joined with .ivy2/local.
    /// </summary>
    private string GetLocalRepositoryFolder() =>
        _fileSystem.Path.Combine(_userContext.GetUserFilePath(), ".ivy2", "local");

    /// <summary>
    /// True only when path lies strictly below baseFolder. The same folder gives ".", and a parent
    /// or sibling gives ".." or a path starting with it. A different drive makes GetRelativePath
    /// return a rooted path, which is also rejected.
    /// </summary>
    private bool IsInsideFolder(string baseFolder, string path)
    {
        var relativePath = _fileSystem.Path.GetRelativePath(
            _fileSystem.Path.GetFullPath(baseFolder),
            _fileSystem.Path.GetFullPath(path));
        return relativePath != "."
            && relativePath != ".."
            && relativePath.StartsWith(".." + _fileSystem.Path.DirectorySeparatorChar) is false
            && relativePath.StartsWith(".." + _fileSystem.Path.AltDirectorySeparatorChar) is false
            && _fileSystem.Path.IsPathRooted(relativePath) is false;
    }

    private IEnumerable<string> GetFailedModules(string commandOutput)
    {
        var matchCollection = Regex.Matches(commandOutput, WarnModuleNotFoundRegex,
            RegexOptions.IgnoreCase | RegexOptions.Multiline);
        if (matchCollection.Any() is false)
        {
            matchCollection = Regex.Matches(commandOutput, ErrorModuleNotFoundRegex,
                RegexOptions.IgnoreCase | RegexOptions.Multiline);
        }

        // The HashSet drops repeated coordinates, so a module reported several times gets only one
        // placeholder.
        var result = new HashSet<string>();
        foreach (Match match in matchCollection)
        {
            result.Add(match.Groups["dep"].Value.Trim());
        }

        return result;
    }

    private async Task<string> ReadIvyDependencyTemplate()
    {
        await using var workflowFile = _resourceProvider.GetResourceStream<NamespaceProvider>("Resources.ivy.xml");
        using var reader = new StreamReader(workflowFile);
        return await reader.ReadToEndAsync(_cancellationToken);
    }

    /// <summary>
    /// Writes the filled template to ivys/ivy.xml under the revision folder.
    /// </summary>
    private async Task WriteDependencyXmlFile(string fileDir, string fileContent)
    {
        try
        {
            var filePath = _fileSystem.Path.Combine(fileDir, "ivys", "ivy.xml");
            _fileSystem.CreateFile(filePath);
            await _fileSystem.WriteFileAsync(filePath, fileContent, _cancellationToken);
        }
        catch (Exception exception)
        {
            _logger.Warning("Failed to create dependency xml file " + fileDir + " due to an error", exception);
        }
    }
    
    /// <summary>
    /// Copies the embedded placeholder jar to jars/&lt;module&gt;.jar under the revision folder; a
    /// failure is only logged.
    /// </summary>
    private async Task WriteDependencyJarFile(string fileDir, string module)
    {
        try
        {
            var filePath = _fileSystem.Path.Combine(fileDir, "jars", module + ".jar");
            await using var workflowFile = _resourceProvider.GetResourceStream<NamespaceProvider>("Resources.jar-file.jar");

            await _fileSystem.CopyTo(workflowFile, filePath, _cancellationToken);
        }
        catch (Exception exception)
        {
            _logger.Warning("Failed to create dependency jar file " + fileDir + " due to an error", exception);
        }
    }
}
