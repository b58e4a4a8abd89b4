/*
 * Fills the SAST connection fields of the configuration being built, taking each value from the
 * flag and falling back to the configuration file through Or. The old-results threshold and the
 * two engine timeouts come only from the file. The password is resolved last, and it goes through
 * EnvironmentVariableOrValue only when a value was found.
 */
using Peldera.Infra;
using ScaResolver.Configuration;
using ScaResolver.Utils;

namespace ScaResolver.CommandLineArgs.CloudConfiguration;

public static class SastConfigurationExtensions
{
    public static void HandleSastConfiguration(
        this ISastConfigurationFlags flags,
        ScaResolverConfiguration configurationsToBePopulated,
        IScaResolverConfiguration configurationFile)
    {
        configurationsToBePopulated.SastServer = flags.SastServer.Or(configurationFile.SastServer);
        configurationsToBePopulated.SastUserName = flags.SastUserName.Or(configurationFile.SastUserName);
        configurationsToBePopulated.SastProjectId = flags.SastProjectId.Or(configurationFile.SastProjectId);
        configurationsToBePopulated.SastProjectName = flags.SastProjectName.Or(configurationFile.SastProjectName);
        configurationsToBePopulated.OldResultsThresholdMinutes = configurationFile.OldResultsThresholdMinutes;
        configurationsToBePopulated.EngineResultsSendTimeOutMinutes = configurationFile.EngineResultsSendTimeOutMinutes;
        configurationsToBePopulated.EngineResultsReceiveTimeOutMinutes = configurationFile.EngineResultsReceiveTimeOutMinutes;
        // The ?. skips EnvironmentVariableOrValue when neither the flag nor the file supplies a
        // password, so SastPassword stays null instead of failing.
        configurationsToBePopulated.SastPassword = flags.SastPassword.Or(configurationFile.SastPassword)?.EnvironmentVariableOrValue();
    }
}
