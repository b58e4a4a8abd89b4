/*
 * Installs the whole requirements file with a single executor call and accepts nothing less than
 * full success. It is the strategy chosen when the scan does not ask for partial results.
 */
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.Pip.CommandExecution;
using Peldera.SourceResolver.Pip.Models;

namespace Peldera.SourceResolver.Pip.DependencyResolution;

internal sealed class InstallPipFullDependenciesStrategy : IInstallPipDependenciesStrategy
{
    private readonly IScanArguments _scanArguments;

    public InstallPipFullDependenciesStrategy(IScanArgumentsProvider scanArgumentsProvider)
    {
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public async Task<InstallationResultDto> TryInstall(string venvPath, string baseDirectory, string manifestFilePath,
        string? additionalParameters, IPipCommandExecutor commandExecutor, IDictionary<string, string>? proxyEnvVars)
    {
        var commandResult  = await commandExecutor.InstallRequirementsFile(proxyEnvVars, additionalParameters, manifestFilePath, baseDirectory, venvPath);
        if (!commandResult.Success)
        {
            // On any failure the exception carries both the error and the standard output of the
            // command; one of RequirementsResolution.ResolveDependencies' catch blocks turns it
            // into a status and message.
            throw new InstallDependenciesFailureException($"Failed to install dependencies from manifest {manifestFilePath}", ResolvingModuleType.Pip, string.Empty,
                commandResult.Error, commandResult.Output);
        }

        // The parameterless DTO means not partial and no potentially private packages.
        return new InstallationResultDto();
    }

    public bool CanInstall()
    {
        return !_scanArguments.ShouldResolvePartialResults;
    }
}
