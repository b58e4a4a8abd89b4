/*
 * Declares command-line flags shared across runs: the project name, where logs go and how verbose
 * they are, quiet mode, the path to the configuration file, exit-code bypass, proxies, stopping on
 * a manifest failure, and turning off parameter sanitization.
 */
using CommandLine;
using Serilog.Events;
using System.Collections.Generic;


namespace ScaResolver.CommandLineArgs.GeneralConfigurations;

public interface ICommonConfigurationFlags
{
    [Option('n', "project-name", HelpText = "Name of the project to use (if the project doesn't exist, it will be created)")]
    string ProjectName { get; set; }

    [Option("logs-path", HelpText = "Path to the directory where logs will be written")]
    string LogsDirectory { get; set; }

    /// <summary>
    /// The type is nullable, so the property stays null when the flag is absent. A later step can
    /// then tell "not given" apart from an explicit level.
    /// </summary>
    [Option("log-level", HelpText = "Logging level")]
    LogEventLevel? LogLevel { get; set; }

    [Option('q', "quiet", HelpText = "If set, logs will not be written to stdout")]
    bool IsQuiet { get; set; }

    [Option('c', "config-path", HelpText = "Configuration file location")]
    string ConfigFileLocation { get; set; }

    [Option("bypass-exitcode", HelpText = "If set, exit code will be overridden to be 0 and make ci/cd pipelines to pass", Default = false)]
    bool BypassExitCode { get; set; }

    /// <summary>
    /// Min = 1 and Max = 2 make the parser reject the flag when it is given with no values or with
    /// three or more.
    /// </summary>
    [Option("proxies", Required = false, HelpText = "Proxies to be used (at least 1 and no more than 2)", Min = 1, Max = 2)]
    ICollection<string> Proxies { get; set; }

    [Option("break-on-manifest-failure", HelpText = "If set, the scan will stop if there is any failure to resolve a manifest file", Default = false)]
    bool BreakOnManifestFailure { get; set; }

    [Option("disable-parameter-sanitization", HelpText = "Disable package managers additional parameters sanitization")]
    bool DisableParameterSanitization { get; set; }
}
