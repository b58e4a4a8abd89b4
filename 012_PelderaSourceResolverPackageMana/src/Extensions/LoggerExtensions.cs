/*
 * Extension methods on IExtendedLogger that give package manager events uniform wording and log
 * levels: failures as warnings, missing tools as errors, fallbacks and added environments as info,
 * and skipped files and command traces as debug. CreateMessage appends any extra text after a
 * dash.
 */
using System;
using System.Runtime.CompilerServices;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.PackageManagersDomain.Extensions;

public static class LoggerExtensions
{
    /// <summary>
    /// The failing step is named by name when it is given, otherwise by the calling member's name
    /// supplied through CallerMemberName. For example, a call from ResolveAsync with "Npm" and no
    /// name logs "Npm package manager failed in ResolveAsync".
    /// </summary>
    public static void PackageManagerFailed(this IExtendedLogger logger, string packageManager,
        string name = null, [CallerMemberName] string callerName = "unknown",
        string additionalMessage = null, Exception exception = null)
    {
        logger.Warning(CreateMessage($"{packageManager} package manager failed in {name ?? callerName}", additionalMessage), exception);
    }

    public static void PackageManagerNotInstalled(this IExtendedLogger logger, string packageManager)
    {
        logger.Error($"{packageManager} package manager is not installed");
    }

    public static void PackageManagerFallback(this IExtendedLogger logger, string packageManager, string manifestFile)
    {
        logger.Info($"{packageManager} package manager could not resolve {manifestFile} in standard way, working with fallback logic");
    }

    public static void PackageManagerShouldNotResolve(this IExtendedLogger logger, string packageManager, string manifestFile)
    {
        logger.Debug($"{packageManager} package manager should not resolve {manifestFile}");
    }

    public static void PackageManagerExecutingCommand(this IExtendedLogger logger, string packageManager,
        string command, string directory = null,
        string additionalMessage = null,
        object additionalInfo = null)
    {
        // " in {directory}" is added only when directory is non-empty, and additionalInfo is
        // passed along as structured data.
        logger.Debug(CreateMessage($"{packageManager} package manager executing command: {command}" +
                                   (!string.IsNullOrEmpty(directory) ? $" in {directory}" : string.Empty),
            additionalMessage), additionalInfo);
    }

    public static void PackageManagerExecutingCommandFailed(this IExtendedLogger logger, string packageManager,
        string command, string directory = null,
        string additionalMessage = null,
        object additionalInfo = null)
    {
        // A failed command is logged at Debug, the same level as a successful command trace, not
        // at Warning.
        logger.Debug(CreateMessage($"{packageManager} package manager failed executing command: {command}" +
                                   (!string.IsNullOrEmpty(directory) ? $" in {directory}" : string.Empty),
            additionalMessage), additionalInfo);
    }
        
    public static void ExecutionEnvironmentAdded(this IExtendedLogger logger, ExecutionEnvironment executionEnvironment)
    {
        logger.Info($"Execution environment: {executionEnvironment.Key} was added to resolution.");
    }

    /// <summary>
    /// Appends " - additionalMessage" only when it is non-empty. For example, ("Npm failed",
    /// "timeout") gives "Npm failed - timeout", while ("Npm failed", null) returns "Npm failed"
    /// unchanged.
    /// </summary>
    private static string CreateMessage(string message, string additionalMessage)
    {
        return message + (!string.IsNullOrEmpty(additionalMessage) ? $" - {additionalMessage}" : string.Empty);
    }
}
