using Peldera.Infra;
using ScaResolver.CommandLineArgs.CloudConfiguration;
using ScaResolver.CommandLineArgs.GeneralConfigurations;
using ScaResolver.CommandLineArgs.PackageManagers;
using ScaResolver.CommandLineArgs.Reports;
using ScaResolver.Configuration;
using ScaResolver.Utils;
using System;
using System.IO;

namespace ScaResolver.Verbs.Online;

/// <summary>
/// Conversion extension methods for online execution mode configuration flags
/// </summary>
public static class OnlineExecutionModeExtensions
{
    /// <summary>
    /// Combines the flags with the file configuration. The Handle* calls are made before the path
    /// fields that follow them.
    /// </summary>
    public static ScaResolverConfiguration HandleConfigurationFlags(this OnlineConfigurationFlags flags,
        IScaResolverConfiguration configurationFile)
    {

        var configuration = new ScaResolverConfiguration
        {
            Mode = ExecutionMode.Online,
            Errors = configurationFile.Errors
        };

        flags.HandleScaConfiguration(configuration, configurationFile);
        flags.HandleSastConfiguration(configuration, configurationFile);
        flags.HandleScanConfigurationFlags(configuration, configurationFile);
        flags.HandlePackageManagersConfigurationFlags(configuration, configurationFile, new FileSystem());
        flags.HandleReportsConfigurationFlags(configuration, configurationFile);
        flags.HandleCommonConfigurationFlags(configuration, configurationFile);

        configuration.NoUploadManifest = flags.NoUploadManifest;
        // Or treats null as missing, so the configuration file value is used when the flag is
        // null.
        configuration.SaveEvidencePath = AdjustEvidencePath(flags.SaveEvidencePath.Or(configurationFile.SaveEvidencePath), "evidence");
        configuration.ContainersResultPath = AdjustEvidencePath(flags.ContainersResultPath.Or(configurationFile.ContainersResultPath), "containers");
        configuration.DisableEvidenceCloudAnalysis = flags.DisableEvidenceCloudAnalysis.Or(configurationFile.DisableEvidenceCloudAnalysis, false);

        return configuration;
    }

    /// <summary>
    /// Example: "out/" becomes "out/evidence-20240101-120000123.json". A path ending in ".json" is
    /// kept as it is, and so is a non-json name that is not an existing directory.
    /// </summary>
    private static string AdjustEvidencePath(string path, string filePrefix)
    {
        if (path.IsNullOrWhitespace())
        {
            return path;
        }

        var fileName = Path.GetFileName(path);
        // The extension check is ordinal and case-sensitive, so ".JSON" is not treated as a file
        // name.
        if (fileName.EndsWith(".json"))
        {
            return path;
        }

        // A name without ".json" that names an existing directory is treated as a directory.
        if (fileName.IsNullOrWhitespace() || Directory.Exists(path))
        {
            var file = $"{filePrefix}-{DateTime.Now:yyyyMMdd-HHmmssfff}.json";
            return Path.Combine(path, file);
        }

        return path;
    }
}
