/*
 * Resolves the dependencies of one Gemfile into the shared resolution service and returns a single
 * result. If a Gemfile.lock sits beside the manifest, that file is parsed. Otherwise the resolver
 * checks that gem and bundler are available, runs a command to write a lock file under a random
 * name, parses it, and deletes it. Every path first resets the service and then sets status,
 * module type and manifest file. Failures go through FailResolution, which resets again so that no
 * partial tree is returned. EndDependencyResolution produces the result in the old or new tree
 * shape, depending on the scan arguments.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.RubyGems.LockFileProcessor;
using Peldera.SourceResolver.RubyGems.LockFileProcessor.CommandExecution;

namespace Peldera.SourceResolver.RubyGems;

public sealed class RubyGemsDependencyResolver(
    IDependencyResolutionService dependencyResolutionService,
    IRubyGemsCommandExecutorService commandExecutorService,
    IExecutionTimeCollector executionTimeCollector,
    IRubyGemsLockFileProcessor lockFileProcessor,
    IScanArgumentsProvider scanArgumentsProvider,
    IFileSystem fileSystem,
    IExtendedLogger logger) : IDependencyResolver
{
    private readonly IDependencyResolutionService _dependencyResolutionService = dependencyResolutionService;
    private readonly IScanArguments _scanArguments = scanArgumentsProvider.GetScanArguments();
    private readonly IExecutionTimeCollector _executionTimeCollector = executionTimeCollector;
    private readonly IRubyGemsCommandExecutorService _commandExecutorService = commandExecutorService;
    private readonly IRubyGemsLockFileProcessor _lockFileProcessor = lockFileProcessor;
    private readonly IFileSystem _fileSystem = fileSystem;
    private readonly IExtendedLogger _logger = logger;
    /// <summary>
    /// Scope names passed to the lock creation command when no lock file exists.
    /// </summary>
    private readonly string[] _developmentScopesList = new[] { "assets", "asset", "test", "tests", "debug" };

    /// <summary>
    /// The null-forgiving operator only silences the compiler. A null option fails the type check
    /// in Resolve, which then returns an empty result.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(
        string baseDirectory,
        string relativeFilePath,
        ResolveOptions? resolveOptions)
    {
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () => Resolve(resolveOptions!, baseDirectory, relativeFilePath),
            "DependencyResolver",
            relativeFilePath,
            ResolvingModuleType.RubyGems.ToString());
    }

    /// <summary>
    /// Runs the same flow as ResolveDependencies, with the options first and non-nullable.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(
        ResolveOptions resolveOptions,
        string baseDirectory,
        string relativeFilePath)
    {
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () => Resolve(resolveOptions, baseDirectory, relativeFilePath),
            "DependencyResolver",
            relativeFilePath,
            ResolvingModuleType.RubyGems.ToString());
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
        // Options of any other type, or null, return nothing and leave the service untouched.
        if (resolveOptions is not RubyGemsResolveOptions options)
        {
            _logger.Debug("This project should not be resolved by RubyGems");
            return Enumerable.Empty<DependencyResolutionResult>();
        }

        // Clears whatever a previous resolution left in the shared service, before anything is set
        // for this manifest.
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.RubyGems);
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);

        var fullManifestPath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
        var directory = _fileSystem.Path.GetDirectoryName(fullManifestPath)!;
        // The lock file is looked for beside the manifest. For example, base "/repo" with
        // "app/Gemfile" gives "/repo/app/Gemfile.lock".
        var lockFilePath = _fileSystem.Path.Combine(directory, "Gemfile.lock");

        if (!_fileSystem.File.Exists(lockFilePath))
        {
            return await ResolveWithoutLockFile(relativeFilePath, fullManifestPath);
        }

        try
        {
            // Dependencies from an existing lock file are always passed as non-development.
            this._lockFileProcessor.ProcessLockFile(this._dependencyResolutionService, lockFilePath, false);
            return new[] { EndDependencyResolution() };
        }
        catch (Exception ex)
        {
            var message = $"Failed to process file '{lockFilePath}'";
            _logger.Warning(message, innerException: ex);
            // FailResolution resets the service, so any nodes added before the exception are
            // dropped.
            return FailResolution(DependencyResolverStatus.FailedToResolve, message, relativeFilePath);
        }
    }

    /// <summary>
    /// Every failure inside this method, including tool checks that throw, becomes a
    /// FailedToResolve result through the outer catch.
    /// </summary>
    private async Task<IEnumerable<DependencyResolutionResult>> ResolveWithoutLockFile(string relativeFilePath, string fullManifestPath)
    {
        try
        {
            // Each tool check returns RubyGemsNotAvailable rather than throwing, so a missing
            // toolchain is reported per manifest.
            var isGemAvailable = await this._commandExecutorService.IsGemAvailable();
            if (!isGemAvailable)
            {
                return FailResolution(DependencyResolverStatus.RubyGemsNotAvailable, "RubyGems not available.",
                    relativeFilePath);
            }

            var isGemBundlerAvailable = await this._commandExecutorService.IsBundlerAvailable();
            if (!isGemBundlerAvailable)
            {
                return FailResolution(DependencyResolverStatus.RubyGemsNotAvailable, "Gem Bundler not available.",
                    relativeFilePath);
            }

            // The manifest is checked only after both tool checks pass.
            if (!this._fileSystem.File.Exists(fullManifestPath))
            {
                _logger.Warning($"Failed to process file '{relativeFilePath}'");
                return FailResolution(DependencyResolverStatus.FailedToResolve, "Could not access manifest file", relativeFilePath);
            }

            // A random name keeps the generated lock file separate from any real Gemfile.lock. It
            // is written next to the manifest, as the path built below assumes.
            var manifestLockFile = this._fileSystem.Path.GetRandomFileName();
            var result = await this._commandExecutorService.RunLockCreationCommand(relativeFilePath, manifestLockFile, this._developmentScopesList, null);

            // A failed lock command is only logged; parsing still runs, and if no file was written
            // the read throws and the catch reports FailedToResolve.
            if (!result.Success)
            {
                _logger.Warning($"failed generating the lock file for the manifest {relativeFilePath}",
                    innerException: null,
                    args: result.Output);
            }

            var lockFilePath = this._fileSystem.Path.Combine(Path.GetDirectoryName(fullManifestPath) ?? string.Empty, manifestLockFile);
            try
            {
                this._lockFileProcessor.ProcessLockFile(this._dependencyResolutionService, lockFilePath, false);
            }
            finally
            {
                // The temporary lock file is deleted whether or not the parse succeeds.
                if (this._fileSystem.File.Exists(lockFilePath))
                {
                    this._fileSystem.DeleteFile(lockFilePath, this._logger);
                }
            }
        }
        catch (Exception ex)
        {
            var message = $"Failed to process file '{relativeFilePath}'";
            _logger.Warning(message, innerException: ex);
            return FailResolution(DependencyResolverStatus.FailedToResolve, message, relativeFilePath);
        }

        // Reached only when the generated lock file was parsed without an exception.
        return new[] { EndDependencyResolution() };
    }

    /// <summary>
    /// Reset comes first because it clears earlier settings. The message, module type, status and
    /// file are then set again, so the result carries only this failure.
    /// </summary>
    private IEnumerable<DependencyResolutionResult> FailResolution(
        DependencyResolverStatus status,
        string message,
        string relativeFilePath)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetMessage(message);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.RubyGems);
        _dependencyResolutionService.SetDependencyResolverStatus(status);
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);

        return new[] { EndDependencyResolution() };
    }

    /// <summary>
    /// The ShouldUseNewTreeStructure scan argument picks between the old and the new tree format of
    /// the same service state.
    /// </summary>
    private DependencyResolutionResult EndDependencyResolution()
    {
        if (!_scanArguments.ShouldUseNewTreeStructure)
        {
            return _dependencyResolutionService.EndDependencyResolutionOldTree();
        }

        return _dependencyResolutionService.EndDependencyResolution();
    }
}

/// <summary>
/// Resolve checks only the type of these options and derives all paths from its own arguments. The
/// name given to the base matches the name under which the registrar module registers the resolver.
/// </summary>
public sealed class RubyGemsResolveOptions : ResolveOptions
{
    public string ManifestFile { get; }

    public string? LockFile { get; }

    public bool ManifestFileShouldNotBeResolved { get; }

    /// <summary>
    /// By default no lock file is set and resolution is not suppressed.
    /// </summary>
    public RubyGemsResolveOptions(string manifestFile, string? lockFile = null, bool shouldNotBeResolved = false)
        : base(DependencyType.RUBYGEMS, nameof(RubyGemsDependencyResolver))
    {
        ManifestFile = manifestFile;
        LockFile = lockFile;
        ManifestFileShouldNotBeResolved = shouldNotBeResolved;
    }
}
