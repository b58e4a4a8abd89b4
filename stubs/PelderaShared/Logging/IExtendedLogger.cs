/*
 * Stand-in for the maker's logging library (Peldera.Logging.Abstractions), which can't be had here.
 * The logger interface every part injects: levelled messages with an optional exception and
 * structured values, and metrics written as log entries.
 */
using Microsoft.Extensions.Logging;
using Peldera.Logging.Metrics;

namespace Peldera.Logging.Abstractions.Interfaces;

public interface IExtendedLogger : ILogger
{
    void Debug(string message, Exception exception = null, object args = null);
    void Debug(string message, object args);
    void Info(string message, Exception exception = null, object args = null);
    void Info(string message, object args);
    void Warning(string message, Exception exception = null, object args = null);
    void Warning(string message, object args);
    void Error(string message, Exception exception = null, object args = null);
    void Error(string message, object args);
    void WriteMetric(IMetric metric);
}

public static class ExtendedLoggerExtensions
{
    /// <summary>Accepts callers that name the exception <c>innerException</c>.</summary>
    public static void Warning(this IExtendedLogger logger, string message, Exception innerException = null, object args = null, bool _ = false) =>
        logger.Warning(message, innerException, args);
}
