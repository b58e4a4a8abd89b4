/*
 * Fills one ScaResolverConfiguration from command-line flags and a loaded configuration file,
 * writing each property of the target in place. Most string settings give the flag value to Or
 * with the file value, then pass the result to ThrowIfNull with the flag's name. List settings
 * come only from flags, and the retry and delay settings come only from the file.
 */
#nullable enable
using ScaResolver.Configuration;
using ScaResolver.Utils;
using System.Linq;
using Peldera.Infra;


namespace ScaResolver.CommandLineArgs.CloudConfiguration;

public static class ScaConfigurationExtensions
{
    public static void HandleScaConfiguration(this IScaConfigurationFlags flags, ScaResolverConfiguration configurationsToBePopulated, IScaResolverConfiguration configurationFile)
    {
        configurationsToBePopulated.Account = flags.Account.Or(configurationFile.Account).ThrowIfNull(nameof(flags.Account));
        configurationsToBePopulated.SsoProviderName = flags.SsoProviderName.Or(configurationFile.SsoProviderName);
        // The check reads SsoProviderName from the target assigned on the line above, so that
        // assignment must stay first. When the name is null or empty, Username and Password are
        // required; otherwise both are left as they already were on the target.
        if (configurationsToBePopulated.SsoProviderName.IsNullOrEmpty())
        {
            configurationsToBePopulated.Username = flags.Username.Or(configurationFile.Username).ThrowIfNull(nameof(flags.Username));
            // After the null check, the password passes through EnvironmentVariableOrValue, and
            // that method's result is what gets stored.
            configurationsToBePopulated.Password = flags.Password.Or(configurationFile.Password).ThrowIfNull(nameof(flags.Password)).EnvironmentVariableOrValue();
        }
        configurationsToBePopulated.AuthenticationServerUrl = flags.AuthenticationServerUrl.Or(configurationFile.AuthenticationServerUrl).ThrowIfNull(nameof(flags.AuthenticationServerUrl));
        configurationsToBePopulated.ServerUrl = flags.ServerUrl.Or(configurationFile.ServerUrl).ThrowIfNull(nameof(flags.ServerUrl));
        // Teams and both tag lists have no fallback to the file. Each one is trimmed, replaced by
        // an empty sequence when null, and copied into a new List.
        configurationsToBePopulated.ProjectTeams = flags.ProjectTeams.Trim().EmptyIfNull().ToList();
        configurationsToBePopulated.ProjectTags = flags.ProjectTags.Trim().EmptyIfNull().ToList();
        configurationsToBePopulated.ScanTags = flags.ScanTags.Trim().EmptyIfNull().ToList();
        configurationsToBePopulated.ScaAppUrl = flags.ScaAppUrl.Or(configurationFile.ScaAppUrl).ThrowIfNull(nameof(flags.ScaAppUrl));
        // Both scan-report timing values are copied from the file only, because no flag exists for
        // either of them.
        configurationsToBePopulated.ScanReportMaxRetries = configurationFile.ScanReportMaxRetries;
        // A flag given wins over the file, which holds its default (None) when it does not say.
        configurationsToBePopulated.SeverityThreshold = flags.SeverityThreshold ?? configurationFile.SeverityThreshold;
        configurationsToBePopulated.ScanReportWaitForFinishDelayInSeconds = configurationFile.ScanReportWaitForFinishDelayInSeconds;
    }

}
