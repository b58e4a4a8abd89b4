/*
 * Copies the general options into the configuration being built: quiet mode, log level, project
 * name, logs directory, exit-code bypass, proxies, manifest-failure behaviour and parameter
 * sanitization. Most of them merge the flag with the file value. Quiet and proxies come only from
 * flags.
 */
using System.Collections.Generic;
using Peldera.Infra;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using ScaResolver.Configuration;
using ScaResolver.Utils;
using Serilog.Events;
namespace ScaResolver.CommandLineArgs.GeneralConfigurations;

public static class CommonConfigurationExtensions
{
    /// <summary>
    /// Project name and logs directory are mandatory after merging flag and file values; log level
    /// falls back to the file's, whose default is Information.
    /// </summary>
    public static void HandleCommonConfigurationFlags(
        this ICommonConfigurationFlags flags,
        ScaResolverConfiguration configurationsToBePopulated,
        IScaResolverConfiguration configurationFile)
    {
        // Quiet has no file fallback, so a configuration file cannot turn it on.
        configurationsToBePopulated.Quiet = flags.IsQuiet;
        // A null flag falls through to the file's level. Any level given on the command line wins,
        // even one equal to the default.
        configurationsToBePopulated.LogLevel = flags.LogLevel ?? configurationFile.LogLevel;
        configurationsToBePopulated.ProjectName = flags.ProjectName.Or(configurationFile.ProjectName).ThrowIfNull(nameof(flags.ProjectName));
        configurationsToBePopulated.LogsDirectory = flags.LogsDirectory.Or(configurationFile.LogsDirectory).ThrowIfNull(nameof(flags.LogsDirectory));
        configurationsToBePopulated.BypassExitCode = flags.BypassExitCode.Or(configurationFile.BypassExitCode);
        // An empty dictionary is set first, so Proxies is never null when no proxies are given.
        // With a non-empty list, ProxiesParameters replaces it with the parsed result and reports
        // parse failures as ArgumentException.
        configurationsToBePopulated.Proxies = new Dictionary<ProxyType, Proxy>();
        configurationsToBePopulated.ProxiesParameters(flags.Proxies);
        configurationsToBePopulated.BreakOnManifestFailure = flags.BreakOnManifestFailure.Or(configurationFile.BreakOnManifestFailure);
        configurationsToBePopulated.DisableParameterSanitization =
            flags.DisableParameterSanitization.Or(configurationFile.DisableParameterSanitization);
    }
}
