/*
 * Holds the fixed strings used to resolve Perl dependencies through Carton: the manifest and lock
 * file names, the executable, its subcommands and the error messages.
 */
namespace Peldera.SourceResolver.Cpan;

public static class Constants
{
    public const string ManifestFileName = "cpanfile";
    public const string LockFileName = ManifestFileName + ".snapshot";
    public const string CartonExecutable = "carton";
    public const string InstallCommand = "install";
    public const string ShowTreeCommand = "tree";
    public const string CartonNotAvailableMessage = "Carton is not available.";
    public const string CartonErrorInstallModulesFailed = "Installing modules failed";
    /// <summary>
    /// This is built from LockFileName at compile time, so it reads "Can't find cpanfile.snapshot".
    /// </summary>
    public const string CartonSnapshotFileMissing = $"Can't find {LockFileName}";
    public const string FailedToInstallMessage = "Failed to install Cpan dependencies";
    public const string EnabledFlag = "SCA_CPAN_ENABLED";
}
