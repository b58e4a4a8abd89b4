/*
 * Package manager failure that always reports PrivateArtifactoryInaccessible. Status is an
 * expression-bodied override, so no constructor can change it.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Exceptions;

public sealed class PrivateArtifactoryInaccessibleException : PackageManagerException
{
    public override DependencyResolverStatus Status => DependencyResolverStatus.PrivateArtifactoryInaccessible;

    /// <summary>
    /// Uses a fixed message and leaves the module type at Unknown and the command details null.
    /// </summary>
    public PrivateArtifactoryInaccessibleException() : base("Private artifactory inaccessible")
    {
    }

    public PrivateArtifactoryInaccessibleException(string message, ResolvingModuleType resolvingModuleType, string command, string error, string output) : base(
        message, resolvingModuleType, command, error, output)
    {
    }
}
