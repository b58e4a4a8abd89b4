/*
 * Resolves a CPAN project's dependencies with carton and feeds the parsed tree into the resolution
 * service. If a cpanfile.snapshot sits beside the manifest, it first tries carton tree alone. Any
 * failure there, a non-zero exit or a parse error, is logged and falls back to carton install
 * followed by carton tree. On that fallback a failing tree command or parse sets FailedToResolve
 * and throws, and the resolver catches the exception.
 */
namespace Peldera.SourceResolver.Cpan.Services;

using System.IO.Abstractions;
using CommandExecution;
using Infrastructure;
using Infrastructure.ScanArgumentsConfiguration;
using Peldera.Logging.Abstractions.Interfaces;
using PackageManagersDomain;
using PackageManagersDomain.Exceptions;
using PackageManagersDomain.Models;
using PackageManagersDomain.NewTreeBuilder;

public sealed class CpanService : ICpanService
{
    private ICpanCommandExecutor _cpanCommandExecutor;
    private ICpanOutputParserProvider _cpanOutputParserProvider;
    private IFileSystem _fileSystem;
    private IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;
    private readonly string _cartonPath;

    public CpanService(ICpanCommandExecutor cpanCommandExecutor,
        ICpanOutputParserProvider cpanOutputParserProvider,
        IScanArgumentsProvider scanArgumentsProvider,
        IFileSystem fileSystem,
        IExtendedLogger logger)
    {
        _cpanCommandExecutor = cpanCommandExecutor;
        _cpanOutputParserProvider = cpanOutputParserProvider;
        _fileSystem = fileSystem;
        _logger = logger;

        _scanArguments = scanArgumentsProvider.GetScanArguments();
        // The same carton path serves the version check, install and tree commands.
        _cartonPath = "carton";
    }

    public async Task ResolveDependencies(IDependencyResolutionService dependencyResolutionService, string fullFilePath)
    {
        // A null directory name becomes empty text, so Combine and the executor always receive a
        // string.
        var workingDirectory = _fileSystem.Path.GetDirectoryName(fullFilePath) ?? string.Empty;
        var manifestFileName = _fileSystem.Path.GetFileName(fullFilePath);
        var cpanfileSnapshotPath = _fileSystem.Path.Combine(workingDirectory, "cpanfile.snapshot");

        try
        {
            // The snapshot is looked up beside the manifest whatever its name, so a cpanfile whose
            // snapshot exists also takes this path.
            if (_fileSystem.File.Exists(cpanfileSnapshotPath))
            {
                var cpanTreeResult = await _cpanCommandExecutor.ExecuteCpanCommand(workingDirectory, _cartonPath, "tree");
                if (cpanTreeResult.ExitCode != 0)
                {
                    throw new InvalidOperationException($"Cpan tree command exited with code {cpanTreeResult.ExitCode}.");
                }
                PopulateDependencyResolutionService(dependencyResolutionService, manifestFileName, cpanTreeResult.Output);

                _logger.Debug("Dependencies resolved without running install.");
                return;
            }
        }
        catch (Exception e)
        {
            // Logged at Info level with no status change, so the fallback below decides the
            // outcome.
            _logger.Info("Failed to resolve dependencies without running install.", e);
            // If we can't resolve dependencies without running install, fallback to install.
        }

        // The install exit code is not checked; only the tree run that follows decides failure.
        await InstallDependencies(workingDirectory);

        // The executor appends the extra arguments itself, so they are not added here.
        var treeCommand = "tree";
        var treeResult = await _cpanCommandExecutor.ExecuteCpanCommand(workingDirectory, _cartonPath, treeCommand);

        if (treeResult.ExitCode != 0)
        {
            dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            dependencyResolutionService.SetMessage("Failed to install dependencies for CPAN.");

            // The exception carries the tree command name with its error and output streams, and
            // the resolver's catch around this call then handles it.
            throw ParseInstallCommandError(treeResult, treeCommand);
        }

        try
        {
            PopulateDependencyResolutionService(dependencyResolutionService, fullFilePath, treeResult.Output);
        }
        catch (Exception e)
        {
            dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            dependencyResolutionService.SetMessage("Failed to build dependencies hierarchy for CPAN.");
            // Only the inner exception's message is kept, tagged with the Cpan module type.
            throw new BuildDependenciesHierarchyException(e.Message, ResolvingModuleType.Cpan);
        }
    }

    private void PopulateDependencyResolutionService(IDependencyResolutionService dependencyResolutionService,
        string manifestFilePath, string commandResults)
    {
        var parsedDeps = _cpanOutputParserProvider.Parse(commandResults);

        // Wrapped as a complete, non-partial result for the given manifest path before the tree
        // resolver writes it into the service.
        var resolutionResult = new DependencyServiceResolutionResult<Model.CpanTreeRow>
        {
            IsPartialResult = false,
            Dependencies = parsedDeps,
            ManifestFileRelativePath = manifestFilePath
        };

        _cpanOutputParserProvider.ResolveTreeDependencies(resolutionResult, dependencyResolutionService);
    }

    private Task<CommandResult> InstallDependencies(string workingDirectory)
    {
        return _cpanCommandExecutor.ExecuteCpanCommand(workingDirectory, _cartonPath, "install");
    }

    private Exception ParseInstallCommandError(CommandResult processOutput, string installCommand)
    {
        return new InstallDependenciesFailureException("Failed to install Cpan dependencies",
            ResolvingModuleType.Cpan,
            installCommand,
            processOutput.Error,
            processOutput.Output);
    }

    public Task<bool> IsInstalled()
    {
        return _cpanCommandExecutor.IsCpanInstalled(_cartonPath);
    }
}
