/*
 * Turns command-line arguments into a scan configuration for one of four verbs: online, offline,
 * upload or version. The injected processor rewrites the arguments first, then they are parsed.
 * The matched verb's flags are merged with a base configuration, after the loader fills in
 * attribute defaults. That base is the one passed in, or the file the flags point to, or
 * Configuration.yml beside the executable. Help and version print and exit the process, while
 * other parse errors throw an ArgumentException that carries the help text.
 */
using CommandLine;
using CommandLine.Text;
using Peldera.Infra;
using ScaResolver.CommandLineArgs.GeneralConfigurations;
using ScaResolver.Verbs;
using ScaResolver.Verbs.Offline;
using ScaResolver.Verbs.Online;
using ScaResolver.Verbs.Upload;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ScaResolver.Configuration;

public class CliConfigurationProvider
{
    private readonly IConfigurationLoader _configurationLoader;
    private readonly ICommandLineArgumentsProcessor _commandLineArgumentsProcessor;
    /// <summary>
    /// File name searched for in the executable's folder when no configuration is passed in and the
    /// flags name no usable file; it is also shown in the help heading.
    /// </summary>
    public const string ConfigurationFile = @"Configuration.yml";

    /// <summary>
    /// Both flags reflect the loader's most recent load, so they only mean something after
    /// GenerateExecutionOptions has run.
    /// </summary>
    public bool IsConfigurationValid => _configurationLoader.IsConfigurationValid;
    public bool IsConfigurationSupported => _configurationLoader.IsConfigurationSupported;

    public CliConfigurationProvider(IConfigurationLoader configurationLoader, ICommandLineArgumentsProcessor commandLineArgumentsProcessor)
    {
        _configurationLoader = configurationLoader;
        _commandLineArgumentsProcessor = commandLineArgumentsProcessor;
    }

    public ScaResolverConfiguration GenerateExecutionOptions(
        IEnumerable<string> args,
        IScaResolverConfiguration? configuration = null)
    {
        try
        {
            ParserResult<object> parsedResult = GetParsedArgs(args);
            var result = new ScaResolverConfiguration();

            // Only the callback for the verb that was parsed runs, and it replaces result. The
            // version verb and the help path exit the process and real parse errors throw, so the
            // empty configuration created above is returned unchanged only if no branch assigns,
            // exits or throws.
            parsedResult.WithParsed<OnlineConfigurationFlags>(flags =>
                    result = OnlineCommandLineFlagsHandler(configuration!, flags))
                .WithParsed<OfflineConfigurationFlags>(flags =>
                    result = OfflineCommandLineFlagsHandler(configuration!, flags))
                .WithParsed<UploadConfigurationFlags>(flags =>
                    result = UploadCommandLineFlagsHandler(configuration!, flags))
                .WithParsed<VersionConfigurationFlags>(HandleVersion)
                .WithNotParsed(errors => HandleHelpAndVersionOutput(errors, parsedResult));

            return result;
        }
        catch (TargetInvocationException e)
        {
            // Rethrows the wrapped exception so callers see the error raised inside a handler
            // rather than the reflection wrapper.
            throw e.InnerException!;
        }
    }

    private ScaResolverConfiguration OnlineCommandLineFlagsHandler(IScaResolverConfiguration configuration,
        OnlineConfigurationFlags flags)
    {
        return flags.HandleConfigurationFlags(GetConfiguration(configuration, flags));
    }

    private ScaResolverConfiguration OfflineCommandLineFlagsHandler(
        IScaResolverConfiguration configuration, OfflineConfigurationFlags flags)
    {
        return flags.HandleConfigurationFlags(GetConfiguration(configuration, flags));
    }

    private ScaResolverConfiguration UploadCommandLineFlagsHandler(
        IScaResolverConfiguration configuration, UploadConfigurationFlags flags)
    {
        return flags.HandleConfigurationFlags(GetConfiguration(configuration, flags));
    }

    /// <summary>
    /// Picks the base configuration in order: the one passed in, then the file named by
    /// ConfigFileLocation, then the default file. A configuration passed in is returned untouched;
    /// every one loaded here gets attribute defaults.
    /// </summary>
    private IScaResolverConfiguration GetConfiguration(IScaResolverConfiguration? configuration, ICommonConfigurationFlags flags)
    {
        try
        {
            if (configuration != null) return configuration;

            if (!flags.ConfigFileLocation.IsNullOrEmpty())
            {
                var configurationFromConfigFileLocation = _configurationLoader.LoadConfiguration(flags.ConfigFileLocation);
                // The loader returns null only when reading failed with a non-YAML error, such as
                // a missing file, and then the default file is tried instead. A path with an
                // unsupported extension gives an empty, non-null configuration, which is used with
                // defaults.
                if (configurationFromConfigFileLocation != null)
                {
                    _configurationLoader.SetPropertiesDefaultValues(configurationFromConfigFileLocation);
                    return configurationFromConfigFileLocation;
                }
            }

            // If the main module's file name is unavailable, the directory part is empty and the
            // path becomes the bare file name, resolved against the current directory.
            string configFilePath = Path.Combine(
                Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName) ?? string.Empty,
                ConfigurationFile);
            IScaResolverConfiguration? configurationFromConfigurationFile = _configurationLoader.LoadConfiguration(configFilePath) 
                                                                            ?? new ScaResolverConfiguration();
            _configurationLoader.SetPropertiesDefaultValues(configurationFromConfigurationFile);

            return configurationFromConfigurationFile;
        }
        catch (YamlDotNet.Core.YamlException exception)
        {
            var result = new ScaResolverConfiguration();
            _configurationLoader.SetPropertiesDefaultValues(result);
            result.Errors = exception.Message;

            return result;
        }
    }

    private ParserResult<object> GetParsedArgs(IEnumerable<string> args)
    {
        Parser parser = new(
            settings =>
            {
                // AutoVersion is off, so the parser adds no implicit version option or verb of its
                // own; enum values match regardless of case, and anything after "--" is taken as a
                // value.
                settings.AutoHelp = true;
                settings.AutoVersion = false;
                settings.CaseInsensitiveEnumValues = true;
                settings.EnableDashDash = true;
            }
        );

        // The parser sees the rewritten arguments, not the raw ones.
        IEnumerable<string> processed = _commandLineArgumentsProcessor.Process(args);

        return parser.ParseArguments<OnlineConfigurationFlags, OfflineConfigurationFlags, UploadConfigurationFlags, VersionConfigurationFlags>(processed);
    }

    private static void HandleHelpAndVersionOutput(IEnumerable<Error> errors, ParserResult<object> parserResult)
    {
        List<Error> errorsList = errors.ToList();

        // Checked first so a version request prints the version line instead of help.
        if (errorsList.IsVersion())
        {
            HandleVersion();
            return;
        }

        var version = GetScaResolverVersion();
        // Builds help for the failed parse, with verbs listed and text wrapped at 80 columns;
        // DefaultParsingErrorsHandler adds the parse error messages to it.
        var helpText = HelpText.AutoBuild(parserResult, ht =>
        {
            ht.Copyright = string.Empty;
            ht.Heading = $"DormeVia Resolver tool.{Environment.NewLine}Version: {version}{Environment.NewLine}Looking for configuration file '{ConfigurationFile}'";
            ht.AdditionalNewLineAfterOption = false;
            ht.AddDashesToOption = true;
            return HelpText.DefaultParsingErrorsHandler(parserResult, ht);
        }, e => e, true, 80);

        // Real parse errors, as opposed to help or version requests, surface as an
        // ArgumentException whose message is the full help text, and the process keeps running.
        if (!errorsList.IsHelp() && !errorsList.IsVersion())
        {
            throw new ArgumentException(helpText);
        }

        System.Console.Write(helpText);
        // A help request ends the process with exit code 0.
        Environment.Exit(0);
    }

    /// <summary>
    /// The optional parameter lets this serve as the version verb's WithParsed callback and as a
    /// direct call; the output does not depend on it.
    /// </summary>
    private static void HandleVersion(VersionConfigurationFlags? flags = null)
    {
        var version = GetScaResolverVersion();
        System.Console.Write("DormeVia Resolver " + version + Environment.NewLine);
        Environment.Exit(0);
    }

    internal static string GetScaResolverVersion()
    {
        var version = (Assembly.GetEntryAssembly()
                      ?? Assembly.GetExecutingAssembly()).GetName().Version?.ToString(3)
                      ?? "1.0.0";

        return version;
    }
}
