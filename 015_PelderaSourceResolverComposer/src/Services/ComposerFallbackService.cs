/*
 * Installs Composer packages with the `cx-composer-cli` executable and plugs that step into the
 * base resolution flow. The install skips scripts, the autoloader and platform requirements, and
 * appends any extra Composer arguments from the scan settings. When the install fails because the
 * lock file is out of date, it retries with `update`. A failure is raised only when the vendor
 * directory has no subdirectories afterwards, so partly installed packages are still scanned.
 */
using System;
using System.IO.Abstractions;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Services;

namespace Peldera.SourceResolver.Composer.Services;

public sealed class ComposerFallbackService : ComposerBaseService
{
    private readonly IComposerCommandExecutor _composerCommandExecutor;
    private readonly IScanArguments _scanArguments;
    private readonly IFileSystem _fileSystem;

    protected override string ComposerPath => "cx-composer-cli";

    public ComposerFallbackService(
        IComposerDependenciesProvider composerDependenciesProvider,
        IComposerCommandExecutor composerCommandExecutor,
        IScanArgumentsProvider scanArgumentsProvider,
        IJsonFileParser jsonFileParser,
        IFileSystem fileSystem,
        IExtendedLogger logger) : base(
        composerDependenciesProvider,
        composerCommandExecutor,
        jsonFileParser,
        fileSystem,
        logger)
    {
        _composerCommandExecutor = composerCommandExecutor;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _fileSystem = fileSystem;
    }

    public override async Task<bool> IsInstalled()
    {
        return await _composerCommandExecutor.IsComposerInstalled(ComposerPath);
    }

    protected override async Task InstallDependencies(string dirPath)
    {
        // With no Composer entry in the scan settings, the extra parameters stay null and
        // interpolate as empty text. The Trim below then removes the trailing space.
        _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.COMPOSER, out var composerAdditionalParameters);
        var args = $"install --no-scripts --no-autoloader --ignore-platform-reqs -n {composerAdditionalParameters}";
        args = args.Trim();
        var processOutput = await _composerCommandExecutor.ExecuteComposerCommand(dirPath, ComposerPath, args);
        if (processOutput.ExitCode != 0)
        {
            // Looks for Composer's stale-lock-file message in stderr. The dots in the pattern are
            // regex wildcards that match any character.
            Match match = Regex.Match(processOutput.Error, "The lock file is not up to date with the latest changes in composer.json. You may be getting outdated dependencies.");
            if (match.Success)
            {
                var updateDependenciesArgs = $"update --no-scripts --ignore-platform-reqs -n {composerAdditionalParameters}";
                updateDependenciesArgs = updateDependenciesArgs.Trim();
                processOutput = await _composerCommandExecutor.ExecuteComposerCommand(dirPath, ComposerPath, updateDependenciesArgs);
                // A failed update is tolerated when vendor already holds at least one
                // subdirectory.
                if (processOutput.ExitCode != 0 && !IsAnyDependenciesInstalled(dirPath))
                {
                    throw ParseInstallCommandError(processOutput, "update --no-scripts --ignore-platform-reqs -n");
                }
            } else if (!IsAnyDependenciesInstalled(dirPath))
            {
                throw ParseInstallCommandError(processOutput, "update --no-scripts --ignore-platform-reqs -n");
            }
        }
    }
    
    /// <summary>
    /// True only when vendor exists and contains at least one subdirectory; loose files alone count
    /// as nothing installed.
    /// </summary>
    private bool IsAnyDependenciesInstalled(string dirPath)
    {
        var vendorPath = _fileSystem.Path.Combine(dirPath, "vendor");
        return _fileSystem.Directory.Exists(vendorPath) && _fileSystem.Directory.GetDirectories(vendorPath).Any();
    }
}
