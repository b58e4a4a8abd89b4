/*
 * Package manager failure raised while generating a dependency tree. It keeps the base
 * FailedToResolve status.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Exceptions;

public sealed class GenerateDependencyTreeFailureException : PackageManagerException
{
    public GenerateDependencyTreeFailureException(string message, ResolvingModuleType resolvingModuleType, string command, string error,
        string output)
        : base(message, resolvingModuleType, command, error, output)
    {
    }

    /// <summary>
    /// Chains to the full constructor with null command, error and output. That constructor already
    /// sets the module type, so the assignment in the body repeats it.
    /// </summary>
    public GenerateDependencyTreeFailureException(string message, ResolvingModuleType resolvingModuleType)
        : this(message, resolvingModuleType, null, null, null)
    {
        ResolvingModuleType = resolvingModuleType;
    }
}
