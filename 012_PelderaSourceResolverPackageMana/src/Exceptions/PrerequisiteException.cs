/*
 * Package manager failure for an unmet prerequisite. It reports PrerequisiteFailed unless a caller
 * supplies another status.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Exceptions;

public sealed class PrerequisiteException : PackageManagerException
{
    /// <summary>
    /// A get-only auto-property override, so constructors can assign a different value.
    /// </summary>
    public override DependencyResolverStatus Status { get; } = DependencyResolverStatus.PrerequisiteFailed;

    public PrerequisiteException(string message, ResolvingModuleType resolvingModuleType, string command, string error, string output) : base(
        message, resolvingModuleType, command, error, output)
    {
    }

    /// <summary>
    /// Command, error and output stay null.
    /// </summary>
    public PrerequisiteException(string message, ResolvingModuleType moduleType) : base(message)
    {
        ResolvingModuleType = moduleType;
    }

    public PrerequisiteException(string message, ResolvingModuleType moduleType, DependencyResolverStatus statusOverride) : base(message)
    {
        ResolvingModuleType = moduleType;
        // Replaces the PrerequisiteFailed default with the given status for this instance only.
        Status = statusOverride;
    }
}
