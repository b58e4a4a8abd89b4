/*
 * Defines the manifest names pip handles: comma-separated requirements globs and the three
 * setuptools file names. The static patterns are used by the environment analyzer.
 * SupportedFilePatterns reports all of them together.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Pip;

internal sealed class PipResolutionConfiguration : IResolutionConfiguration
{
    private const string RequirementsFileName = "requirements.txt,requirements-*.txt,requirement.txt,requirement-*.txt";

    public const string PyProjectTomlFile = "pyproject.toml";
    public const string SetupCfgFile = "setup.cfg";
    public const string SetupPyFile = "setup.py";

    public static readonly ScanFilePattern PipRequirementsScanPattern = new(RequirementsFileName);
    public static readonly ScanFilePattern PipSetupToolsScanPattern = new(PyProjectTomlFile, SetupCfgFile, SetupPyFile);

    /// <summary>
    /// A new pattern instance is built on each access.
    /// </summary>
    public ScanFilePattern SupportedFilePatterns => new(RequirementsFileName, PyProjectTomlFile, SetupCfgFile, SetupPyFile);
}
