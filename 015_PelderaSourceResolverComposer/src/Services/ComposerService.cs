/*
 * Installs Composer dependencies by running the "composer" executable found on the path. Both the
 * installed check and the install command go through IComposerCommandExecutor. The install
 * arguments are the fixed install flags plus any Composer-specific extra arguments, which are read
 * from the scan configuration once in the constructor. A non-zero exit code ends the install with
 * an exception built from the command result.
 */
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Services;
using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.Composer.Services;

public sealed class ComposerService : ComposerBaseService
{
    private readonly IScanArguments _scanArguments;
    private readonly IComposerCommandExecutor _composerCommandExecutor;

    protected override string ComposerPath => "composer";

    public ComposerService(
        IComposerDependenciesProvider composerDependenciesProvider,
        IComposerCommandExecutor composerCommandExecutor,
        IScanArgumentsProvider scanArgumentsProvider,
        IJsonFileParser jsonFileParser,
        IFileSystem fileSystem,
        IExtendedLogger logger)
        : base(composerDependenciesProvider, composerCommandExecutor, jsonFileParser, fileSystem, logger)
    {
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _composerCommandExecutor = composerCommandExecutor;
    }

    public override Task<bool> IsInstalled() =>
        _composerCommandExecutor.IsComposerInstalled(ComposerPath);

    protected override async Task InstallDependencies(string workingDirectory)
    {
        // args stays null when no extra Composer arguments are configured.
        _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.COMPOSER, out var args);
        // A null args interpolates as empty text, and Trim removes the trailing space; with
        // "--prefer-dist" configured, the command ends in "-n --prefer-dist".
        var installCommand = $"{Constants.CommandToInstallDependencies} {args}".Trim();

        var result = await _composerCommandExecutor.ExecuteComposerCommand(workingDirectory, ComposerPath, installCommand);
        if (result.ExitCode != 0)
        {
            throw ParseInstallCommandError(result, installCommand);
        }
    }
}
