/*
 * Package manager failure raised while building a dependency hierarchy. It keeps the base
 * FailedToResolve status.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Exceptions;

public sealed class BuildDependenciesHierarchyException : PackageManagerException
{
    public BuildDependenciesHierarchyException(string message, ResolvingModuleType resolvingModuleType, string command, string error,
        string output)
        : base(message, resolvingModuleType, command, error, output)
    {
    }

    /// <summary>
    /// Leaves Command, Error and Output null and sets only the module type.
    /// </summary>
    public BuildDependenciesHierarchyException(string message, ResolvingModuleType resolvingModuleType) : base(message)
    {
        ResolvingModuleType = resolvingModuleType;
    }
}
