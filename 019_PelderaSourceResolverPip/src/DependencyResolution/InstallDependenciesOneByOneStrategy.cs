/*
 * Installs a requirements file's entries into a virtual environment so that a failing package does
 * not stop the others and the scan can report partial results. TryInstall reads the manifest and
 * strips comments. Index, constraint and trusted-host lines go to the shared flag collector, and
 * nested -r includes are skipped. Every other line is quoted and mapped to the options the
 * collector returns at that point, and the whole map goes to the executor in one call. On failure,
 * each remaining error line is logged, and when the extractor regex matches it the line is
 * recorded as a potentially private package.
 */
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure.EmbeddedResources;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Pip.CommandExecution;
using Peldera.SourceResolver.Pip.Models;
using System.IO.Abstractions;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using MoreLinq.Extensions;

namespace Peldera.SourceResolver.Pip.DependencyResolution;

internal sealed class InstallDependenciesOneByOneStrategy : IInstallPipDependenciesStrategy
{
    private readonly IRequirementFileFlagCollector _requirementFileFlagCollector;
    private readonly CancellationToken _cancellationToken;
    private readonly IScanArguments _scanArguments;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    /// <summary>
    /// Matches either "name==version" or "name@version", with whitespace allowed around the
    /// separator, or a bare name that is the whole line. The package group excludes whitespace,
    /// quotes, '=' and '@'. For example, "requests==2.31.0" gives package "requests" and version
    /// "2.31.0", while "requests" alone matches only the second branch, so it has no version group.
    /// </summary>
    private readonly Regex _dependencyExtractor = new (@"(?<=^\s*)(?<package>[^\s""=@]+)\s*(?<separator>={2}|@)\s*(?<version>.*)|^(?<package>[^\s""=@]+)$", RegexOptions.Compiled);
    
    public InstallDependenciesOneByOneStrategy(IRequirementFileFlagCollector requirementFileFlagCollector, ICancellationTokenProvider cancellationTokenProvider, IScanArgumentsProvider scanArgumentsProvider, IFileSystem fileSystem, IExtendedLogger logger, IEmbeddedResourceProvider embeddedResourceProvider)
    {
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
        _requirementFileFlagCollector = requirementFileFlagCollector;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _fileSystem = fileSystem;
        _logger = logger;
    }

    /// <summary>
    /// This returns the opposite of InstallPipFullDependenciesStrategy.CanInstall, so for a given
    /// scan only one of the two strategies accepts.
    /// </summary>
    public bool CanInstall() => _scanArguments.ShouldResolvePartialResults;

    public async Task<InstallationResultDto> TryInstall(string venvPath, string baseDirectory,
        string manifestFilePath, string? additionalParameters, IPipCommandExecutor commandExecutor,
        IDictionary<string, string>? proxyEnvVars)
    {
        var requirementFileLines = await _fileSystem.File.ReadAllLinesAsync(manifestFilePath, _cancellationToken);
        var isPartialResult = false;
        List<Package> potentialPrivate = new();
        
        var directoryName = _fileSystem.Path.GetDirectoryName(manifestFilePath) ?? string.Empty;

        var dependencies = new Dictionary<string, string>();
        foreach (var line in requirementFileLines)
        {
            // Blank lines and full-line comments are dropped before any parsing, so they never
            // reach the flag collector or the dependency map.
            if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#")) continue;
            
            //remove comments
            var lineClean = RemoveComments(line);

            // Flag lines are consumed here and never become dependencies; they only change the
            // collector's state for the requirement lines that follow them.
            if (IsAdditionalOption(directoryName, lineClean))
                continue;
            
            var requirementId = GetRequirementId(directoryName, lineClean);
            
            // The options are read per requirement, after every earlier flag line has been passed
            // to the collector, so a flag affects only requirements listed below it.
            string installOptions = _requirementFileFlagCollector.GetOptions();
            // If the same quoted requirement appears twice, TryAdd keeps the first entry and its
            // options.
            dependencies.TryAdd(requirementId, installOptions);
        }

        // All requirements go to the executor in one call, run from the manifest's directory with
        // the proxy variables and any extra scan parameters.
        CommandResult pipInstallOutput = await commandExecutor.ExecuteScriptCommand(proxyEnvVars, dependencies, additionalParameters, directoryName, venvPath, _cancellationToken);

        if (!pipInstallOutput.Success)
        {
            // Every error line left by GetFailedDependencies counts as one failed requirement; it
            // is logged and, if it can be parsed, added to the potential-private list.
            GetFailedDependencies(pipInstallOutput).ForEach(failedDependency =>
            {
                _logger.Warning($"Cannot install the package specified by '{failedDependency}' at {manifestFilePath} due to an error.", null, null);
                AddPotentialPrivate(potentialPrivate, failedDependency);
            });
            isPartialResult = true;
        }

        LogEmptyResult(manifestFilePath, isPartialResult, !potentialPrivate.Any());

        return new InstallationResultDto(isPartialResult, potentialPrivate);
    }

    /// <summary>
    /// Splits stderr into lines and drops blank lines and the "command terminated with exit code"
    /// status lines, leaving only lines that describe failed requirements.
    /// </summary>
    private static IEnumerable<string> GetFailedDependencies(CommandResult pipInstallOutput)
    {
        return pipInstallOutput
            .Error
            .Split(Environment.NewLine, StringSplitOptions.None)
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Where(s => !s.StartsWith("command terminated with exit code"));
    }

    private static string RemoveComments(string inputValue)
    {
        // Only a '#' preceded by whitespace starts a comment, so a '#' inside a token (such as a
        // URL fragment) survives. For example, "flask==2.0  # web" becomes "flask==2.0".
        return Regex.Replace(inputValue, @"\s#.*", string.Empty).Trim();
    }

    private bool IsAdditionalOption(string directoryName, string line)
    {
        // A nested requirements include is skipped entirely and its contents are not installed by
        // this strategy.
        if (line.StartsWith("-r"))
        {
            return true;
        }

        if (line.StartsWith("-i") || line.StartsWith("--index-url") || line.StartsWith("--extra-index-url"))
        {
            _requirementFileFlagCollector.UpdateIndexOptions(line);
            return true;
        }

        if (line.StartsWith("-c") || line.StartsWith("--constraint"))
        { 
            _requirementFileFlagCollector.UpdateInstallOptions(directoryName, line);
            return true;
        }

        if (line.StartsWith("--trusted-host"))
        {
            _requirementFileFlagCollector.UpdateGeneralOptions(line);
            return true;
        }
        
        return false;
    }

    private string GetRequirementId(string directoryName, string line)
    {
        // Editable "-e" lines are passed through as written; other lines may have an archive path
        // rewritten before the whole id is wrapped in backslash-escaped quotes for the executor.
        var treatedRequirementId = line.StartsWith("-e")
            ? line
            : IsLocal(line, directoryName);

        return "\\\"" + treatedRequirementId + "\\\"";
    }

    /// <summary>
    /// Paths ending in .whl, .tar.gz or .zip are combined with the manifest folder and then made
    /// relative to it again, which gives a normalized path relative to that folder; any other
    /// requirement is returned unchanged.
    /// </summary>
    private string IsLocal(string line, string directoryName)
        => EndsWithZip(line) ? _fileSystem.Path.GetRelativePath(directoryName, _fileSystem.Path.Combine(directoryName, line)) : line;

    private static bool EndsWithZip(string file)
        => file.EndsWith(".whl") || file.EndsWith(".tar.gz") || file.EndsWith(".zip");
    
    
    private Package ParsePackage(string dependencyId)
    {
        var match = _dependencyExtractor.Match(dependencyId);
        var packageName = match.Groups["package"].Value;

        // A bare name has no version group, so it is reported with the version "latest".
        var version = match.Groups["version"].Success 
            ? match.Groups["version"].Value
            : "latest";

        return new Package(packageName, version);
    }
    
    private void AddPotentialPrivate(ICollection<Package> potentialPrivate, string requirementId)
    {
        if (_dependencyExtractor.IsMatch(requirementId))
        {
            potentialPrivate.Add(ParsePackage(requirementId));
            return;
        }

        _logger.Info("Could not process dependency version correctly: \"" + requirementId + "\"");
    }

    /// <summary>
    /// This logs only when the install failed and not one error line could be parsed into a
    /// package.
    /// </summary>
    private void LogEmptyResult(string requirementsPath, bool isPartialResult, bool noPotentialPrivate)
    {
        if (isPartialResult && noPotentialPrivate)
        {
            _logger.Info($"Could not resolve any dependency for file: {requirementsPath}");
        }
    }
}
