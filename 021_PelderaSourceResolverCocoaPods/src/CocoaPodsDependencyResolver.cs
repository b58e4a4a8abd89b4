/*
 * Resolves the dependencies of one Podfile into a shared, stateful IDependencyResolutionService.
 * Both public entry points time the same private Resolve. Resolve resets the service and tags it
 * with the file and module type. It then skips Podfile.lock entries and checks that the pod tool
 * is present. After that it either uses the lock file named in the options or has the command
 * executor generate one beside the Podfile. The parsed pods and their child links go into the
 * service, a status is set, and EndResolution builds the result in the tree form chosen by the
 * scan arguments.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CocoaPods.CommandExecutor;
using Peldera.SourceResolver.CocoaPods.Parser;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.CocoaPods;

public sealed class CocoaPodsDependencyResolver : IDependencyResolver
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly ICocoaPodsCommandExecutor _cocoaPodsCommandExecutor;
    private readonly IPodfileLockParser _podfileLockParser;
    private readonly IScanArguments _scanArguments;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IFileSystem _fileSystem;

    public CocoaPodsDependencyResolver(
        IDependencyResolutionService dependencyResolutionService,
        ICocoaPodsCommandExecutor cocoaPodsCommandExecutor,
        IScanArgumentsProvider scanArgumentsProvider,
        IPodfileLockParser podfileLockParser,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IFileSystem fileSystem)
    {
        _dependencyResolutionService = dependencyResolutionService;
        // The scan arguments object is fetched once here and consulted later to choose between the
        // new and old tree result forms.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _cocoaPodsCommandExecutor = cocoaPodsCommandExecutor;
        _podfileLockParser = podfileLockParser;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _fileSystem = fileSystem;
    }

    /// <summary>
    /// This entry point and ResolveDependenciesNewTree run the identical Resolve with reordered
    /// parameters. The result form comes from ShouldUseNewTreeStructure, not from which entry point
    /// is called.
    /// </summary>
    public async Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        return await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () =>
            {
                return Resolve(
                    resolveOptions,
                    baseDirectory,
                    relativeFilePath);
            }, "DependencyResolver", relativeFilePath, ResolvingModuleType.CocoaPods.ToString());
    }

    public async Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
        return await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () =>
            {
                return Resolve(
                    resolveOptions,
                    baseDirectory,
                    relativeFilePath);
            }, "DependencyResolver", relativeFilePath, ResolvingModuleType.CocoaPods.ToString());
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
        // Options that are not CocoaPods options with DependencyType COCOAPODS are turned away
        // before the shared service is touched. The result is built from null arguments, in V2 or
        // V1 form.
        if (resolveOptions is not CocoaPodsResolveOptions cocoaPodsResolveOptions
            || resolveOptions.DependencyType != Infrastructure.DependencyType.COCOAPODS)
        {
            _logger.Debug("This project should not be resolved by CocoaPods");

            return _scanArguments.ShouldUseNewTreeStructure
                ? new DependencyResolutionResultV2(null!, null!).ToArray()
                : new DependencyResolutionResultV1(null!).ToArray();
        }

        // Resetting first clears whatever an earlier resolution left in the shared service before
        // this file's name and module type are recorded.
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.CocoaPods);

        // The options analyzer also registers Podfile.lock paths, and they are closed here as
        // ShouldNotBeResolved so a project is resolved only through its Podfile. The match is on
        // the file name alone and ignores case, e.g. ios/podfile.LOCK.
        if (ShouldIgnoreFile(relativeFilePath))
        {
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.ShouldNotBeResolved);
            return EndResolution().ToArray();
        }

        // A missing pod tool throws a PrerequisiteException that is not caught here, so it
        // propagates to the caller instead of becoming a FailedToResolve status.
        await CheckIfAvailable();
        // GetResults catches its own exceptions and sets FullResults or FailedToResolve itself, so
        // EndResolution below always runs.
        await GetResults(baseDirectory, relativeFilePath, cocoaPodsResolveOptions);

        return EndResolution().ToArray();
    }

    private bool ShouldIgnoreFile(string fullFilePath)
    {
        return _fileSystem.Path.GetFileName(fullFilePath).EqualsIgnoreCase(Constants.LockFileName);
    }

    private async Task GetResults(string baseDirectory, string relativeFilePath, CocoaPodsResolveOptions resolveOptions)
    {
        // A failure while locating or generating the lock file leaves this empty, which skips
        // parsing below and keeps the FailedToResolve status set in the catch.
        var podfileLockPath = string.Empty;
        try
        {
            podfileLockPath = await GetPodfileLockPath(baseDirectory, relativeFilePath, resolveOptions);
        }
        catch (Exception e)
        {
            _logger.Warning(e.Message, e);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            _dependencyResolutionService.SetMessage($"CocoaPodsDependencyResolver failed - {e.Message}");            
        }

        if (!string.IsNullOrEmpty(podfileLockPath))
        {
            PopulateDependencyResolutionService(podfileLockPath);
        }
    }

    private async Task<string> GetPodfileLockPath(string baseDirectory, string relativeFilePath, CocoaPodsResolveOptions resolveOptions)
    {
        // Example: base /repo and ios/Podfile give /repo/ios. A bare Podfile has an empty
        // directory part and gives /repo.
        var manifestFileDirectory =
            _fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(relativeFilePath) ?? string.Empty);

        string podfileLockPath;
        // With no lock file beside the Podfile at analysis time, one is generated in the manifest
        // directory and read from there under the fixed name Podfile.lock.
        if (string.IsNullOrEmpty(resolveOptions.LockFile))
        {
            await _cocoaPodsCommandExecutor.GeneratePodfileLock(manifestFileDirectory);
            podfileLockPath = _fileSystem.Path.Combine(manifestFileDirectory, "Podfile.lock");
        }
        else
        {
            // Path.Combine returns a rooted second argument unchanged, e.g. Combine("/repo",
            // "/repo/ios/Podfile.lock") gives /repo/ios/Podfile.lock.
            podfileLockPath = _fileSystem.Path.Combine(baseDirectory, resolveOptions.LockFile);
        }

        return podfileLockPath;
    }

    private async Task CheckIfAvailable()
    {
        var isCocoaPodsAvailable = await _cocoaPodsCommandExecutor.IsCocoaPodsAvailable();
        if (!isCocoaPodsAvailable)
        {
            throw new PrerequisiteException($"{nameof(ResolvingModuleType.CocoaPods)} is not available", ResolvingModuleType.CocoaPods, DependencyResolverStatus.PrerequisiteFailed);
        }
    }

    /// <summary>
    /// Any read or parse error is logged and reported as FailedToResolve instead of being thrown,
    /// so one bad lock file does not stop the scan.
    /// </summary>
    private void PopulateDependencyResolutionService(string podfileLockPath)
    {
        try
        {
            // FullResults is set only after every dependency was added. An exception part-way
            // leaves the pods added so far in the service but sets FailedToResolve.
            var podfileLockContent = _fileSystem.ReadFile(podfileLockPath, _logger);
            var resolvedDependencies = _podfileLockParser.ParsePodfileLock(podfileLockContent);
            AddDependenciesToResolutionService(resolvedDependencies);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
        }
        catch (Exception e)
        {
            _logger.Warning(e.Message, e);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            _dependencyResolutionService.SetMessage($"CocoaPodsDependencyResolver failed - {e.Message}");            
        }
    }

    /// <summary>
    /// Each pod is added and then linked to each child found by name in the same dictionary;
    /// children absent from it get no link. With input from PodfileLockParser, every child name is
    /// also a key. A child may be linked before its own AddDependency call, depending on dictionary
    /// order.
    /// </summary>
    private void AddDependenciesToResolutionService(IDictionary<string,ResolvedDependencyV2> resolvedDependencies)
    {
        foreach (var (_, resolvedDependency) in resolvedDependencies)
        {
            var children = resolvedDependency.Children;
            _dependencyResolutionService.AddDependency(resolvedDependency);
            children.ForEach(i =>
            {
                resolvedDependencies.TryGetValue(i.Name, out var childResolvedDependency);
                if (childResolvedDependency != null)
                {
                    _dependencyResolutionService.AddChildDependency(resolvedDependency, childResolvedDependency);
                }
            });
        }
    }

    private DependencyResolutionResult EndResolution()
    {
        // This is the same flag that chose V2 or V1 for rejected options in Resolve, so both paths
        // return matching forms.
        if (_scanArguments.ShouldUseNewTreeStructure)
        {
            return _dependencyResolutionService.EndDependencyResolution();
        }
        else
        {
            return _dependencyResolutionService.EndDependencyResolutionOldTree();
        }
    }
}
