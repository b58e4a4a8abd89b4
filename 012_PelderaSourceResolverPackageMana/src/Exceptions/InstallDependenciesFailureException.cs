/*
 * Package manager failure raised while installing dependencies. It keeps the base FailedToResolve
 * status.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Exceptions;

public sealed class InstallDependenciesFailureException : PackageManagerException
{
    public InstallDependenciesFailureException(string message, ResolvingModuleType resolvingModuleType, string command, string error,
        string output)
        : base(message, resolvingModuleType, command, error, output)
    {
    }

    /// <summary>
    /// Passes null command, error and output to the full constructor. The module type is set there
    /// and then assigned again in the body.
    /// </summary>
    public InstallDependenciesFailureException(string message, ResolvingModuleType resolvingModuleType)
        : this(message, resolvingModuleType, null, null, null)
    {
        ResolvingModuleType = resolvingModuleType;
    }
}
