/*
 * Writes uniform start, finish and failure log lines, naming the step by an explicit name or else
 * by the calling member, with an optional suffix.
 */
using Peldera.Logging.Abstractions.Interfaces;
using System;
using System.Runtime.CompilerServices;

namespace Peldera.SourceResolver.Infrastructure.Extensions;

public static class LoggerExtensions
{
    /// <summary>
    /// With no name, the compiler fills callerName with the calling member, so a call inside
    /// Resolve logs "Started Resolve".
    /// </summary>
    public static void StartMessage(this IExtendedLogger logger, string? name = null, [CallerMemberName] string callerName = "unknown", string? additionalMessage = null, object? additionalInfo = null)
    {
        logger.Info(CreateMessage($"Started {name ?? callerName}", additionalMessage), additionalInfo);
    }

    public static void FinishMessage(
        this IExtendedLogger logger, string? name = null, [CallerMemberName] string callerName = "unknown", string? additionalMessage = null, object? additionalInfo = null)
    {
        logger.Info(CreateMessage($"Finished {name ?? callerName}", additionalMessage), additionalInfo);
    }

    public static void FailMessage(
        this IExtendedLogger logger, string? name = null, [CallerMemberName] string callerName = "unknown", string? additionalMessage = null, object? additionalInfo = null, Exception? exception = null)
    {
        // Failures go out at warning level, not error, with the exception passed along.
        logger.Warning(CreateMessage($"{name ?? callerName} failed", additionalMessage), exception, additionalInfo);
    }

    private static string CreateMessage(string message, string? additionalMessage)
    {
        // A null or empty suffix adds nothing; "x" turns "Started Resolve" into "Started Resolve -
        // x".
        return message + (!string.IsNullOrEmpty(additionalMessage) ? $" - {additionalMessage}" : "");
    }
}
