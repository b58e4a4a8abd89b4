/*
 * Base class for package manager failures. It carries the module type, the failed command and that
 * command's error and output text, and exposes a resolver status that subclasses can override. Log
 * writes all of these as a single warning.
 */
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.PackageManagersDomain.Exceptions;

public abstract class PackageManagerException : System.Exception
{
    public string Command { get; set; }
    public string Error { get; set; }
    public string Output { get; set; }
    public ResolvingModuleType ResolvingModuleType { get; set; }
    /// <summary>
    /// Defaults to FailedToResolve. Subclasses override it to report a more specific status.
    /// </summary>
    public virtual DependencyResolverStatus Status => DependencyResolverStatus.FailedToResolve;

    protected PackageManagerException(string message, ResolvingModuleType resolvingModuleType, string command, string error, string output) :
        base(message)
    {
        ResolvingModuleType = resolvingModuleType;
        Command = command;
        Error = error;
        Output = output;
    }

    /// <summary>
    /// Leaves Command, Error and Output null and the module type at its default, Unknown.
    /// </summary>
    protected PackageManagerException(string message) : base(message)
    {
    }

    public void Log(IExtendedLogger logger)
    {
        var logObject = new
        {
            ResolvingModuleType,
            Command,
            Error,
            Output
        };

        logger.Warning(Message, this, logObject);
    }
}
