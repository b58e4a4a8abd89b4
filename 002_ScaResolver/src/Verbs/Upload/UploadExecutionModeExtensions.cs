/*
 * Builds an upload-mode ScaResolverConfiguration by merging flags over configuration file values,
 * then checks that each result file to upload exists. Unlike offline mode it never generates or
 * creates paths: the resolver result file is required, a SAST result file replaces live SAST
 * settings when given, and a containers file can be discovered next to the resolver results.
 */
using Peldera.Infra;
using ScaResolver.CommandLineArgs.CloudConfiguration;
using ScaResolver.CommandLineArgs.GeneralConfigurations;
using ScaResolver.CommandLineArgs.Reports;
using ScaResolver.Configuration;
using ScaResolver.Utils;
using System;
using System.IO;
using System.Linq;

namespace ScaResolver.Verbs.Upload;

/// <summary>
/// Conversion extension methods for upload execution mode configuration flags
/// </summary>
public static class UploadExecutionModeExtensions
{
    public static ScaResolverConfiguration HandleConfigurationFlags(this UploadConfigurationFlags flags,
        IScaResolverConfiguration configuration)
    {
        var config = new ScaResolverConfiguration
        {
            Mode = ExecutionMode.Upload,
            Errors = configuration.Errors
        };

        flags.HandleScaConfiguration(config, configuration);
        flags.HandleReportsConfigurationFlags(config, configuration);
        flags.HandleCommonConfigurationFlags(config, configuration);

        var sastResultPath = flags.SastResultPath.Or(configuration.SastResultPath);
        // A missing value is stored as string.Empty rather than null before the check below reads
        // it.
        config.SastResultPath = string.IsNullOrEmpty(sastResultPath) ? string.Empty : sastResultPath.ValidateFilePath(nameof(flags.SastResultPath));

        // A SAST result file and live SAST server settings exclude each other: the server settings
        // load only when no result file is given.
        if (config.SastResultPath.IsNullOrEmpty())
        {
            flags.HandleSastConfiguration(config, configuration);
        }

        // ValidateFilePath returns null only for blank input and throws for a missing file, so
        // ThrowIfNull here reports the case where no source gave a path.
        config.ResolverResultPath =
            flags.ResolverResultPath.Or(configuration.ResolverResultPath).ValidateFilePath(nameof(flags.ResolverResultPath))
                .ThrowIfNull(nameof(flags.ResolverResultPath));
        // The fallback tests raw nulls; with none given, discovery uses the unvalidated resolver
        // path, so 'out/res.json' searches 'out' for names containing 'container'.
        config.ContainersResultPath = flags.ContainersResultPath == null && configuration.ContainersResultPath == null
            ? (flags.ResolverResultPath.Or(configuration.ResolverResultPath)).FindContainerResultsFilePath()
            : (flags.ContainersResultPath.Or(configuration.ContainersResultPath)).ValidateFilePath(
                nameof(flags.ContainersResultPath));

        var manifestsPath = flags.ManifestsPath.Or(configuration.ManifestsPath);
        config.ManifestsPath = string.IsNullOrEmpty(manifestsPath) ? string.Empty : Path.GetFullPath(manifestsPath);

        return config;
    }

    /// <summary>
    /// Blank input yields null; otherwise the absolute path must name an existing file, and its
    /// extension is not checked.
    /// </summary>
    private static string ValidateFilePath(this string path, string propertyName)
    {
        if (path.IsNullOrWhitespace())
        {
            return null;
        }

        path = Path.GetFullPath(path);
        if (Path.GetFileName(path).IsNullOrWhitespace() || !File.Exists(path))
        {
            throw new ArgumentException($"\"{propertyName}\" the specified path must contain an json file");
        }

        return path;
    }

    private static string FindContainerResultsFilePath(this string path)
    {
        if (path.IsNullOrWhitespace())
        {
            return null;
        }

        path = Path.GetFullPath(path);
        var directoryPath = Path.GetDirectoryName(path);

        if (directoryPath.IsNullOrWhitespace())
        {
            return null;
        }

        // Searches only the top level of the folder; with several matches the first returned wins,
        // and Directory.GetFiles does not promise any sort order.
        var files = Directory.GetFiles(directoryPath, "*container*", SearchOption.TopDirectoryOnly);
        if (files.Length == 0)
        {
            return null;
        }

        return files.FirstOrDefault();
    }
}
