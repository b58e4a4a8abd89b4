/*
 * Failure categories read from resolver JSON; NativeMavenApiService tests for
 * RepositoryNotAccessible.
 */
namespace Peldera.SourceResolver.Maven.MavenApi;

internal enum ResolutionFailureCode
{
    TransferCorrupted,
    TransferFailed,
    ArtifactDescriptionInvalid,
    ArtifactDescriptionMissing,
    RepositoryNotAccessible,
    UnknownError = 100
}
