/*
 * Builds an offline-mode ScaResolverConfiguration by merging command-line flags over configuration
 * file values, flag first. The shared handlers run first, since the later steps read
 * EnableContainerScan and SastServer from the configuration being built. Result paths are then
 * made absolute: a directory receives a generated timestamped JSON name, and missing folders are
 * created on disk as a side effect.
 */
using Peldera.Infra;
using ScaResolver.CommandLineArgs.CloudConfiguration;
using ScaResolver.CommandLineArgs.GeneralConfigurations;
using ScaResolver.CommandLineArgs.PackageManagers;
using ScaResolver.Configuration;
using ScaResolver.Utils;
using System;
using System.IO;

namespace ScaResolver.Verbs.Offline;

/// <summary>
/// Conversion extension methods for offline execution mode configuration flags
/// </summary>
public static class OfflineExecutionModeExtensions
{
    public static ScaResolverConfiguration HandleConfigurationFlags(this OfflineConfigurationFlags flags,
        IScaResolverConfiguration configurationFile)
    {
        var configuration = new ScaResolverConfiguration
        {
            Mode = ExecutionMode.Offline,
            Errors = configurationFile.Errors
        };

        flags.HandleSastConfiguration(configuration, configurationFile);
        flags.HandleScanConfigurationFlags(configuration, configurationFile);
        flags.HandleCommonConfigurationFlags(configuration, configurationFile);
        flags.HandlePackageManagersConfigurationFlags(configuration, configurationFile, new FileSystem());

        // AdjustResultsPath maps blank input to null before ThrowIfNull, so an absent resolver
        // path fails with an ArgumentException naming ResolverResultPath.
        configuration.ResolverResultPath = (flags.ResolverResultPath.Or(configurationFile.ResolverResultPath))
            .AdjustResultsPath(flags.ProjectName, "sca").ThrowIfNull(nameof(flags.ResolverResultPath));

        if (configuration.EnableContainerScan)
        {
            // Example: with no containers path anywhere and resolver path 'out/res.json', the
            // result is 'out/<project>-containers-<timestamp>.json' beside it; no ThrowIfNull
            // follows, so null is allowed.
            configuration.ContainersResultPath = flags.ContainersResultPath == null && configurationFile.ContainersResultPath == null
                ? (flags.ResolverResultPath.Or(configurationFile.ResolverResultPath)).AdjustContainersResultsPath(flags.ProjectName, "containers")
                : (flags.ContainersResultPath.Or(configurationFile.ContainersResultPath)).AdjustResultsPath(flags.ProjectName, "containers");
        }

        if (!configuration.SastServer.IsNullOrEmpty())
        {
            configuration.SastResultPath = (flags.SastResultPath.Or(configurationFile.SastResultPath))
                .AdjustResultsPath(flags.ProjectName, "sast").ThrowIfNull(nameof(flags.SastResultPath));
        }

        configuration.ShouldUseNewTreeStructure = configurationFile.ShouldUseNewTreeStructure;

        return configuration;
    }

    private static string AdjustResultsPath(this string path, string projectName, string type)
    {
        if (path.IsNullOrWhitespace())
        {
            return null;
        }

        // Relative paths resolve against the process's current directory.
        path = Path.GetFullPath(path);

        // The check matches a path ending in ".json" that is not an existing directory, and it
        // creates the parent folder.
        if (path.EndsWith(".json") && !Directory.Exists(path))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path) ?? string.Empty);
            return path;
        }

        // IsDirectory creates a missing folder first, so a path like 'out/results' that does not
        // exist becomes a directory holding the generated file.
        if (!IsDirectory(path))
        {
            return path;
        }

        // The fff specifier adds milliseconds to the local-time stamp, so only runs within the
        // same millisecond share a name.
        var file = $"{projectName ?? "project-name"}-{type}-{DateTime.Now:yyyyMMdd-HHmmssfff}.json";
        return Path.Combine(path, file);
    }

    private static string AdjustContainersResultsPath(this string path, string projectName, string type)
    {
        if (path.IsNullOrWhitespace())
        {
            return null;
        }

        path = Path.GetFullPath(path);
        var directoryPath = Path.GetDirectoryName(path);

        var file = $"{projectName ?? "project-name"}-{type}-{DateTime.Now:yyyyMMdd-HHmmssfff}.json";
        // Short-circuiting keeps IsDirectory from creating a folder named after a '.json' path;
        // such a path has its file name replaced by a generated name in the same folder.
        if (path.EndsWith(".json") || !IsDirectory(path))
        {
            return Path.Combine(directoryPath, file);
        }

        return Path.Combine(path, file);
    }

    private static bool IsDirectory(string path)
    {
        // Creating the folder first makes GetAttributes succeed for a path that did not exist yet.
        Directory.CreateDirectory(path);
        var attributes = File.GetAttributes(path);
        return (attributes & FileAttributes.Directory) == FileAttributes.Directory;
    }
}
