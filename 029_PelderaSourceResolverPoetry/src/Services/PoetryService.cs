/*
 * Fills a dependency-resolution service with one Poetry project's tree. It checks that poetry can
 * run, installs dependencies when no lock file was found, has the tree generator build the rows,
 * and passes them to the shared text-tree resolver. Each failure is thrown as an exception
 * carrying the Poetry module type.
 */
using System.IO.Abstractions;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;
using Peldera.SourceResolver.Poetry.Models;

namespace Peldera.SourceResolver.Poetry.Services;

public sealed class PoetryService : IPoetryService
{
    private readonly IPoetryDependencyTreeGeneratorService _poetryDependencyTreeGenerator;
    private readonly IPoetryCommandExecutorService _poetryCommandExecutor;
    private readonly IScanArguments _scanArguments;
    private readonly IFileSystem _fileSystem;

    public PoetryService(IPoetryDependencyTreeGeneratorService poetryDependencyTreeGenerator,
        IPoetryCommandExecutorService poetryCommandExecutor,
        IScanArgumentsProvider scanArgumentsProvider,
        IFileSystem fileSystem)
    {
        _poetryDependencyTreeGenerator = poetryDependencyTreeGenerator;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _poetryCommandExecutor = poetryCommandExecutor;
        _fileSystem = fileSystem;
    }

    public async Task ResolveDependencyTree(PoetryResolveOptions resolveOptions, string baseDirectory, string relativeFilePath,
        IDependencyResolutionService dependencyResolutionService)
    {
        var poetryInstalled = await _poetryCommandExecutor.IsPoetryInstalled();
        if (!poetryInstalled)
        {
            // Checked before anything else, so a missing poetry reports PoetryNotAvailable rather
            // than a later command failure.
            throw new PrerequisiteException("Poetry is not available", PackageManagersDomain.ResolvingModuleType.Poetry,
                PackageManagersDomain.DependencyResolverStatus.PoetryNotAvailable);
        }

        // The project directory is the manifest's folder under baseDirectory: base /src with
        // app/pyproject.toml gives /src/app, and a bare pyproject.toml gives /src.
        var workingDirectory = _fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(relativeFilePath) ?? string.Empty);
        // When a poetry.lock sits beside the manifest, install is skipped and the show commands
        // run without it.
        var shouldGetDependenciesFromLockFile = resolveOptions.LockFile != null;
        if (!shouldGetDependenciesFromLockFile)
        {
            string? additionalArguments = string.Empty;
            // Extra arguments come from the scan arguments under POETRY. When that map is null the
            // call is skipped and the empty string stays; either empty or null ends as plain
            // poetry install.
            _scanArguments.AdditionalScanArguments?.TryGetValue(DependencyType.POETRY, out additionalArguments);
            var installDependenciesCommandResult = await _poetryCommandExecutor.InstallDependencies(workingDirectory, additionalArguments);
            if (installDependenciesCommandResult.ExitCode != 0)
            {
                throw new InstallDependenciesFailureException("Poetry dependencies tree generator fail to execute command to install dependencies",
                    PackageManagersDomain.ResolvingModuleType.Poetry);
            }
        }

        var poetryInfoList = await _poetryDependencyTreeGenerator.GenerateDependencyTree(workingDirectory);
        TextTreeDependencyResolver<PoetryTextTreeRow>.ResolveTreeDependencies(poetryInfoList, dependencyResolutionService);
    }
}
