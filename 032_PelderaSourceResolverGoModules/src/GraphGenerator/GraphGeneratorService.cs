/*
 * Produces Go module graph text for one manifest, either by running the module tools directly or
 * through a fallback that temporarily rewrites the manifest. The direct path requires go to be
 * available, downloads modules when no lock file was supplied, and turns a failed graph command
 * into an exception. Both paths pass the raw graph output through the same reduction. It keeps one
 * version per module name, the highest seen, and prints the surviving edges as "parent child"
 * lines. The fallback path writes the original manifest text back even when an exception escapes.
 */
using System.IO.Abstractions;
using System.Text;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.GoModules.CommandExecutor;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using NuGet.Versioning;

namespace Peldera.SourceResolver.GoModules.GraphGenerator;

public sealed class GraphGeneratorService : IGraphGeneratorService
{
    private readonly IGoModulesCommandExecutor _commandExecutor;
    private readonly IGoModulesFallbackService _fallbackService;
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly CancellationToken _cancelationToken;

    public GraphGeneratorService(
        IGoModulesCommandExecutor goModulesCommandExecutor,
        IGoModulesFallbackService goModulesFallbackService,
        IFileSystem fileSystem,
        IExtendedLogger logger,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _fallbackService = goModulesFallbackService;
        _commandExecutor = goModulesCommandExecutor;
        _fileSystem = fileSystem;
        _logger = logger;
        // The scan cancellation token is fetched once and used when reading the manifest in the
        // fallback path.
        _cancelationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public Task<GraphGenerationResult> GenerateDependenciesGraph(string baseDirectory, string relativeFilePath, GoModulesResolveOptions resolveOptions)
    {
        return GenerateGraph(baseDirectory, relativeFilePath, resolveOptions);
    }

    public Task<GraphGenerationResult> GenerateDependenciesGraphFallback(string baseDirectory, string relativeFilePath)
    {
        return GenerateGraphFallback(baseDirectory, relativeFilePath);
    }

    private async Task<GraphGenerationResult> GenerateGraph(string baseDirectory, string relativeFilePath, GoModulesResolveOptions resolveOptions)
    {
        var isGoModulesInstalled = await _commandExecutor.IsGoModulesInstalled();
        if (!isGoModulesInstalled)
        {
            throw new PrerequisiteException(
                "Go Modules is not available",
                ResolvingModuleType.GoModules,
                DependencyResolverStatus.PrerequisiteFailed);
        }

        // For base "/src" and relative path "svc/go.mod", commands run in "/src/svc"; a bare
        // "go.mod" yields the base directory itself.
        var workingDirectory = _fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(relativeFilePath) ?? string.Empty);

        // go mod download runs only when no lock file was found, so an existing go.sum is used as
        // it is.
        if (resolveOptions.LockFile == null)
        {
            await _commandExecutor.GenerateGoSum(workingDirectory);
        }

        // throwOnError makes a nonzero exit raise BuildDependenciesHierarchyException, so a result
        // that reaches the next line has exit code 0.
        var graphCommandResult = await _commandExecutor.GenerateGraph(workingDirectory, throwOnError: true);

        var output = BuildDependencyGraph(graphCommandResult);

        return new GraphGenerationResult
        {
            Output = output,
            ExitCode = graphCommandResult.ExitCode,
            ErrorMessage = graphCommandResult.Error
        };
    }

    private async Task<GraphGenerationResult> GenerateGraphFallback(string baseDirectory, string relativeFilePath)
    {
        var workingDirectory = _fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(relativeFilePath) ?? "");
        var manifestFileFullPath = _fileSystem.Path.Combine(workingDirectory, _fileSystem.Path.GetFileName(relativeFilePath) ?? "");
        // This text is the only copy used to restore the manifest later.
        var originalFileContent = await _fileSystem.ReadFileAsync(manifestFileFullPath, _logger, _cancelationToken);

        string output;
        CommandResult graphCommandResult;
        try
        {
            await _fallbackService.ApplyFallbackSystem(manifestFileFullPath, originalFileContent);
            graphCommandResult = await _commandExecutor.GenerateGraph(workingDirectory);
            output = BuildDependencyGraph(graphCommandResult);
        }
        finally
        {
            // Runs even if the rewrite or the graph step throws, so the manifest on disk goes back
            // to its original text.
            RestoreFiles(manifestFileFullPath, originalFileContent);
        }

        // The fallback graph's exit code is passed through as is; a nonzero value is reported
        // here, not thrown.
        return new GraphGenerationResult
        {
            IsFallback = true,
            Output = output,
            ExitCode = graphCommandResult?.ExitCode ?? 0,
            ErrorMessage = graphCommandResult?.Error
        };
    }

    private void RestoreFiles(string filePath, string originalFileContent)
    {
        // An empty original is not written back.
        if (!string.IsNullOrEmpty(originalFileContent))
        {
            _fileSystem.WriteFile(filePath, originalFileContent);
        }
    }
    
    private string BuildDependencyGraph(CommandResult graphCommandResult)
    {
        var graphLines = graphCommandResult.Output
            .Split(Environment.NewLine)
            .ToList()
            .Select(line => SplitValue(line, " "));

        var modulesDict = new Dictionary<string, GoModule>();
        foreach (var (moduleData, childModuleData) in graphLines)
        {
            // Blank lines, such as a trailing empty one, produce an empty parent and are skipped.
            if (moduleData.IsNullOrEmpty())
            {
                continue;
            }

            var (moduleName, moduleVersion) = SplitValue(moduleData, "@");
            var (childModuleName, childModuleVersion) = SplitValue(childModuleData, "@");

            // A parent older than the version already kept yields null, so edges that start from
            // outdated versions are dropped.
            var module = GetGoModule(modulesDict, moduleName, moduleVersion);
            if (module == null)
            {
                continue;
            }

            var childModule = GetGoModule(modulesDict, childModuleName, childModuleVersion);
            // A null child is redirected only when its version parsed; a parse failure leaves it
            // null, and the edge is skipped.
            if (childModule == null && SemanticVersion.TryParse(childModuleVersion.TrimStart('v'), out _))
            {
                // An older child version points at the kept (highest) version.
                childModule = modulesDict[childModuleName];
            }

            if (childModule == null)
            {
                continue;
            }

            module.AddChild(childModule);
        }

        return BuildOutputString(modulesDict);
    }

    /// <summary>
    /// Returns both parts only when the separator occurs exactly once. "example.com/app" split at
    /// "@" gives (example.com/app, empty), and a value with several separators also keeps just the
    /// first part.
    /// </summary>
    private static (string, string) SplitValue(string value, string separator)
    {
        var parts = value.Split(separator);
        return parts.Length != 2 ? (parts[0], string.Empty) : (parts[0], parts[1]);
    }

    private GoModule? GetGoModule(IDictionary<string, GoModule> modules, string name, string version)
    {
        if (!modules.TryGetValue(name, out var module))
        {
            module = new GoModule(name, version);
            modules.Add(name, module);

            return module;
        }

        if (version.IsNullOrEmpty())
        {
            return module;
        }

        var parseResult = SemanticVersion.TryParse(version.TrimStart('v'), out var semanticVersion);
        if (parseResult == false)
        {
            _logger.Warning("Error parsing go module version. Module: " + name + ", Version: " + version);
            return null;
        }

        // Compares against the stored SemanticVersion, which is the last version that parsed for
        // this module.
        var compareResult = semanticVersion!.CompareTo(module.SemanticVersion);
        if (compareResult < 0)
        {
            return null;
        }
        else if (compareResult > 0)
        {
            module.UpdateVersion(version);
        }

        return module;
    }

    /// <summary>
    /// Prints one line per kept edge as "name@version name@version", using the bare name when a
    /// version is empty; the final trim removes the trailing line break.
    /// </summary>
    private static string BuildOutputString(IReadOnlyDictionary<string, GoModule> modules)
    {
        var output = new StringBuilder();
        foreach (var module in modules.Values)
        {
            foreach (var child in module.Children)
            {
                output.AppendLine($"{module.GetIdentification()} {child.GetIdentification()}");
            }
        }

        return output.ToString().Trim();
    }
}
