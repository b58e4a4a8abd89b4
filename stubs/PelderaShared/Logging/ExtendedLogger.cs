/*
 * Stand-in for the maker's logging library (Peldera.Logging.Logger): LogManager, the logger
 * factory and its configuration. Lines go to standard output (unless disabled) and to a log file in
 * the configured folder, filtered by level; structured values are appended as JSON.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Metrics;
using Serilog.Events;

namespace Peldera.Logging.Logger;

public sealed class CustomLoggerConfiguration
{
    public bool Pretty { get; set; }
    public string LogFileLocation { get; set; }
    public bool EnableStdout { get; set; } = true;
    public string LogEventLevel { get; set; } = nameof(Serilog.Events.LogEventLevel.Information);
    public bool EnableMetrics { get; set; }
}

/// <summary>Level names as the program compares them with its configured <see cref="LogEventLevel"/>.</summary>
public static class LogLevel
{
    public const LogEventLevel Verbose = LogEventLevel.Verbose;
    public const LogEventLevel Debug = LogEventLevel.Debug;
    public const LogEventLevel Information = LogEventLevel.Information;
    public const LogEventLevel Warning = LogEventLevel.Warning;
    public const LogEventLevel Error = LogEventLevel.Error;
}

public sealed class ExtendedLoggerFactory
{
    private readonly object _sync = new();
    private readonly StreamWriter _file;

    public ExtendedLoggerFactory(CustomLoggerConfiguration configuration, object enricher)
    {
        Configuration = configuration ?? new CustomLoggerConfiguration();
        MinimumLevel = Enum.TryParse<LogEventLevel>(Configuration.LogEventLevel, true, out var level) ? level : LogEventLevel.Information;
        if (!string.IsNullOrWhiteSpace(Configuration.LogFileLocation))
        {
            Directory.CreateDirectory(Configuration.LogFileLocation);
            var path = Path.Combine(Configuration.LogFileLocation, $"log-{DateTime.Now:yyyyMMdd}.log");
            _file = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
        }
    }

    public CustomLoggerConfiguration Configuration { get; }
    public LogEventLevel MinimumLevel { get; }

    public IExtendedLogger CreateLogger(string name) => new ExtendedLogger(this, name);

    internal void Write(LogEventLevel level, string name, string message, Exception exception, object args)
    {
        if (level < MinimumLevel)
        {
            return;
        }

        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Abbreviation(level)}] {name}: {message}";
        if (args != null)
        {
            line += " " + JsonConvert.SerializeObject(args, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }

        if (exception != null)
        {
            line += Environment.NewLine + exception;
        }

        lock (_sync)
        {
            if (Configuration.EnableStdout)
            {
                Console.WriteLine(line);
            }

            _file?.WriteLine(line);
        }
    }

    private static string Abbreviation(LogEventLevel level) => level switch
    {
        LogEventLevel.Verbose => "VRB",
        LogEventLevel.Debug => "DBG",
        LogEventLevel.Information => "INF",
        LogEventLevel.Warning => "WRN",
        LogEventLevel.Error => "ERR",
        _ => "FTL"
    };
}

public static class LogManager
{
    private static ExtendedLoggerFactory _factory = new(new CustomLoggerConfiguration(), null);

    public static void Initialize(ExtendedLoggerFactory factory) => _factory = factory;

    public static IExtendedLogger GetLogger(Type type) => new ExtendedLogger(null, type.FullName);

    public static IExtendedLogger GetCurrentClassLogger() =>
        new ExtendedLogger(null, new System.Diagnostics.StackFrame(1, false).GetMethod()?.DeclaringType?.FullName ?? "Logger");

    internal static ExtendedLoggerFactory Factory => _factory;
}

internal sealed class ExtendedLogger : IExtendedLogger
{
    private readonly ExtendedLoggerFactory _factory;
    private readonly string _name;

    // A logger made before LogManager.Initialize follows the factory set later.
    public ExtendedLogger(ExtendedLoggerFactory factory, string name)
    {
        _factory = factory;
        _name = name;
    }

    private ExtendedLoggerFactory Factory => _factory ?? LogManager.Factory;

    public void Debug(string message, Exception exception = null, object args = null) => Factory.Write(LogEventLevel.Debug, _name, message, exception, args);
    public void Debug(string message, object args) => Debug(message, null, args);
    public void Info(string message, Exception exception = null, object args = null) => Factory.Write(LogEventLevel.Information, _name, message, exception, args);
    public void Info(string message, object args) => Info(message, null, args);
    public void Warning(string message, Exception exception = null, object args = null) => Factory.Write(LogEventLevel.Warning, _name, message, exception, args);
    public void Warning(string message, object args) => Warning(message, null, args);
    public void Error(string message, Exception exception = null, object args = null) => Factory.Write(LogEventLevel.Error, _name, message, exception, args);
    public void Error(string message, object args) => Error(message, null, args);

    public void WriteMetric(IMetric metric)
    {
        if (Factory.Configuration.EnableMetrics)
        {
            Factory.Write(LogEventLevel.Information, _name, $"Metric {metric.Name}", null, metric);
        }
        else
        {
            Factory.Write(LogEventLevel.Verbose, _name, $"Metric {metric.Name}", null, metric);
        }
    }

    public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) =>
        Factory.Write((LogEventLevel)Math.Min((int)logLevel, (int)LogEventLevel.Fatal), _name, formatter(state, exception), exception, null);

    public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel) => (int)logLevel >= (int)Factory.MinimumLevel;

    public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;
}
