/*
 * Lists the outcomes a dependency resolution can report, from full results through partial results
 * to specific failures such as a missing or invalid file, a failed command or HTTP request, or a
 * package manager that is not available.
 */
namespace Peldera.SourceResolver.PackageManagersDomain;

public enum DependencyResolverStatus
{
    FullResults,
    ShouldNotBeResolved,
    UserExcluded,
    PartialResults,
    /// <summary>
    /// FailedToResolve is the status every PackageManagerException reports unless a subclass
    /// overrides it.
    /// </summary>
    FailedToResolve,
    PrerequisiteFailed,
    PackageManagerNotAvailable,
    FileNotFound,
    InvalidFile,
    CommandExecutionFailed,
    HttpRequestFailed,
    PrivateArtifactoryInaccessible,
    BowerNotAvailable,
    CocoaPodsNotAvailable,
    ComposerNotAvailable,
    CpanNotAvailable,
    GoModulesNotAvailable,
    GradleNotAvailable,
    IvyNotAvailable,
    LernaNotAvailable,
    MavenNotAvailable,
    NpmNotAvailable,
    NugetNotAvailable,
    PipNotAvailable,
    PoetryNotAvailable,
    RubyGemsNotAvailable,
    SbtNotAvailable,
    SwiftPmNotAvailable,
    YarnNotAvailable,
    GradlePropertiesFileMissing,
    // Reported by the analysis service for a result sent back to it; no resolver sets them.
    VulnerabilityDbError,
    MissingLicenseDb
}
