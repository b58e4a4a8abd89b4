/*
 * Fixed strings used by the Composer resolver: manifest and lock file names, command arguments and
 * a warning text.
 */
namespace Peldera.SourceResolver.Composer;

public static class Constants
{
    public const string ManifestFileName = "composer.json";
    public const string LockFileName = "composer.lock";

    /// <summary>
    /// Runs non-interactively (-n) and skips scripts and autoloader generation; the update command
    /// differs by keeping autoloader generation.
    /// </summary>
    public const string CommandToInstallDependencies = "install --no-scripts --no-autoloader --ignore-platform-reqs -n";
    public const string CommandToUpdateDependencies = "update --no-scripts --ignore-platform-reqs -n";

    public const string LockFileOutdatedError = "The lock file is not up to date with the latest changes in composer.json. You may be getting outdated dependencies.";
}
