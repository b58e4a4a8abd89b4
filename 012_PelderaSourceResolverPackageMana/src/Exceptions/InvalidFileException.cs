/*
 * Package manager failure for a manifest file that cannot be used. It reports InvalidFile instead
 * of the base FailedToResolve status.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Exceptions;

public sealed class InvalidFileException : PackageManagerException
{
    /// <summary>
    /// An initialized auto-property, so every instance reports InvalidFile.
    /// </summary>
    public override DependencyResolverStatus Status { get; } = DependencyResolverStatus.InvalidFile;

    /// <summary>
    /// Command, error and output are left null.
    /// </summary>
    public InvalidFileException(string message, ResolvingModuleType resolvingModuleType) : base(message, resolvingModuleType, null, null,
        null)
    {
    }

    public InvalidFileException(string message, ResolvingModuleType resolvingModuleType, string command, string error, string output) : base(
        message, resolvingModuleType, command, error, output)
    {
    }
}
