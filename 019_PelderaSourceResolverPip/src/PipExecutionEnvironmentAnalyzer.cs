using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.FileSystem;

namespace Peldera.SourceResolver.Pip;

[ExcludeFromCodeCoverage]
internal sealed class PipExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    /// <summary>
    /// Sentinel for "no parent directory"; the wildcard walk stops when it reaches this value.
    /// </summary>
    private const string RootConfigProjectPath = ".";
    private const string ProjectPathConfigWildCard = "*";

    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;
    /// <summary>
    /// Passed to every pyproject.toml read so a cancelled scan aborts the read.
    /// </summary>
    private readonly CancellationToken _cancellationToken;

    public PipExecutionEnvironmentAnalyzer(
        IFileSystem fileSystem,
        IExtendedLogger logger,
        IScanArgumentsProvider scanArgumentsProvider,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _logger = logger;
        _fileSystem = fileSystem;
        // Both values are fetched once here and shared by every later lookup.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        // The ?? makes requirements files win outright; setuptools candidates, and any file reads
        // they need, are only examined when no requirements file matched.
        var executionEnvironment = GenerateRequirementsResolveOptions(relativeFilePaths)
            ?? await GenerateSetupToolsResolveOptions(relativeFilePaths, baseDirectory);

        if (executionEnvironment is null)
        {
            // Neither kind of manifest was found, so no environment is reported.
            return Enumerable.Empty<ExecutionEnvironment>();
        }

        _logger.ExecutionEnvironmentAdded(executionEnvironment);

        return executionEnvironment.ToSingleItemArray();
    }

    private ExecutionEnvironment GenerateRequirementsResolveOptions(IEnumerable<string> relativeFilePaths)
    {
        var pythonResolutionPattern = new ScanFilePattern();
        pythonResolutionPattern.AppendPatterns(PipResolutionConfiguration.PipRequirementsScanPattern);

        var keyName = ResolvingModuleType.Pip.ToString().ToLower();
        if (_scanArguments.AdditionalManifestPatterns.TryGetValue(keyName, out var userDefinedPattern))
        {
            // User patterns are joined with commas, the same comma-separated form used by the
            // built-in requirements names.
            pythonResolutionPattern.AppendPatterns(new ScanFilePattern(string.Join(",",userDefinedPattern)));
        }

        // The first matching path in input order wins, not the most specific one.
        var bestMatch = relativeFilePaths.FirstOrDefault(p => pythonResolutionPattern.IsMatchingAnyPattern(p));

        if (!string.IsNullOrEmpty(bestMatch))
        {
            return SelectExecutionEnvironment(bestMatch);
        }

        return null;
    }

    private async Task<ExecutionEnvironment> GenerateSetupToolsResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        // This is a deferred query; the Contains check further down enumerates it again.
        var matchingFiles = relativeFilePaths.Where(p => PipResolutionConfiguration.PipSetupToolsScanPattern.IsMatchingAnyPattern(p));
        foreach (var relativeFilePath in matchingFiles)
        {
            if (relativeFilePath.EndsWith("pyproject.toml", StringComparison.InvariantCultureIgnoreCase))
            {
                var filePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
                // The file is split into lines, and each trimmed line is checked for a
                // "[tool.poetry]" header. A pyproject.toml with no such line is selected; a Poetry
                // project is skipped and the loop moves on.
                if (string.IsNullOrEmpty((await _fileSystem.ReadFileAsync(filePath, _logger, _cancellationToken))
                        .Split(new[] { "\r\n", "\n", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                        .ToList()
                        .FirstOrDefault(s => s.Trim().StartsWith("[tool.poetry]"))))
                {
                    return SelectExecutionEnvironment(relativeFilePath);
                }
            }
            else if (relativeFilePath.EndsWith("setup.py", StringComparison.InvariantCultureIgnoreCase))
            {
                // A setup.py is skipped when a pyproject.toml with the same prefix is also a
                // candidate. For example, "lib/setup.py" looks for "lib/pyproject.toml"; that
                // pyproject.toml then decides on its own.
                if (!matchingFiles.Contains(relativeFilePath.Replace("setup.py", "pyproject.toml")))
                {
                    return SelectExecutionEnvironment(relativeFilePath);
                }
            }
            else if (relativeFilePath.EndsWith("setup.cfg", StringComparison.InvariantCultureIgnoreCase))
            {
                // A setup.cfg never selects an environment by itself.
                continue;
            }
            else
            {
                // Any other path matched by the setuptools pattern is taken as is.
                return SelectExecutionEnvironment(relativeFilePath);
            }
        }

        // Reached when every candidate was skipped, for example a Poetry pyproject.toml alongside
        // only a setup.cfg.
        return null;
    }

    private bool FindWildCardConfig(string configProjectPath, out PythonVersion configuredValue)
    {
        configuredValue = PythonVersion.V3;
        var relativeProjectPathstoPythonVersionsMapping = _scanArguments.ProjectRelativePathsToPythonVersionsMapping;
        while (configProjectPath != RootConfigProjectPath)
        {
            if(relativeProjectPathstoPythonVersionsMapping.TryGetValue(configProjectPath + "/" + ProjectPathConfigWildCard, out var configuredInstalledVersion))
            {
                configuredValue = configuredInstalledVersion;
                return true;
            }
            // The parent of a top-level directory is ".", which ends the loop.
            configProjectPath = GetParentDirectoryNameInConfig(configProjectPath);
        }
        if(configProjectPath == RootConfigProjectPath && relativeProjectPathstoPythonVersionsMapping.TryGetValue(ProjectPathConfigWildCard, out var WildCardConfiguredValue))
        {
            configuredValue = WildCardConfiguredValue;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the text before the last separator, or "." when there is none or the result would be
    /// empty. For example, "src/app/requirements.txt" gives "src/app", while "requirements.txt" and
    /// "/x" both give ".".
    /// </summary>
    private string GetParentDirectoryNameInConfig(string path)
    {
        var lastSeparatorIndex = path.LastIndexOf(_fileSystem.Path.DirectorySeparatorChar);
        string parentDirectory = lastSeparatorIndex < 0 ? string.Empty : path.Substring(0, lastSeparatorIndex);
        return string.IsNullOrEmpty(parentDirectory) ? RootConfigProjectPath : parentDirectory;
    }

    private ExecutionEnvironment SelectExecutionEnvironment(string path)
    {
        var configProjectPath = GetParentDirectoryNameInConfig(path);

        // An exact key for the manifest's directory is checked first; the short-circuit || runs
        // the wildcard walk only when it is missing. With neither, the default V3 applies.
        var configuredPyVersion = _scanArguments.ProjectRelativePathsToPythonVersionsMapping.TryGetValue(configProjectPath, out var projectPythonVersion) || FindWildCardConfig(configProjectPath, out projectPythonVersion) 
                                ? projectPythonVersion
                                : PipResolveOptions.DefaultPythonVersion;

        // Only V2 maps to Python 2; every other configured value yields Python 3.
        switch (configuredPyVersion)
        {
            case PythonVersion.V2:
                return ExecutionEnvironment.Python2;
            default:
                return ExecutionEnvironment.Python3;
        }
    }
}
