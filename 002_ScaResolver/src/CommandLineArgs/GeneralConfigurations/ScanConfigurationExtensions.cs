/*
 * Resolves the scan options into the configuration: scan path, exclusions, dependency filters,
 * archive extraction, private dependency and container settings. Where the file has a value, it is
 * merged with the flag. HandleScanConfigurationFlags sets the simple fields first, then calls
 * PopulatePrivateValues and PopulateContainersValues. Those two check flag combinations and throw
 * ArgumentException before they write anything. The container image cache directory is required
 * and is checked last, so a missing value is reported only after the other checks pass.
 */
using System;
using System.IO;
using System.Linq;
using Peldera.Infra;
using ScaResolver.Configuration;
using ScaResolver.Utils;

namespace ScaResolver.CommandLineArgs.GeneralConfigurations;

public static class ScanConfigurationExtensions
{
    public static void HandleScanConfigurationFlags(
        this IScanConfigurationFlags flags,
        ScaResolverConfiguration configurationsToBePopulated,
        IScaResolverConfiguration configurationFile)
    {
        // GetFullPath resolves a relative path against the current directory; run from /home/app,
        // "src" becomes /home/app/src. A null or empty ScanPath makes it throw.
        configurationsToBePopulated.ScanPath = Path.GetFullPath(flags.ScanPath);
        configurationsToBePopulated.ExcludePatterns = flags.ExcludePatterns.Or(configurationFile.ExcludePatterns);
        configurationsToBePopulated.OverrideDefaultExcludes = flags.OverrideDefaultExcludes.Or(configurationFile.OverrideDefaultExcludes);
        configurationsToBePopulated.IgnoreDevDependencies = flags.IgnoreDevDependencies.Or(configurationFile.IgnoreDevDependencies);
        configurationsToBePopulated.IgnoreTestDependencies = flags.IgnoreTestDependencies.Or(configurationFile.IgnoreTestDependencies);
        // Archive extraction settings come only from flags. The configuration file has no fallback
        // for them.
        configurationsToBePopulated.ExtractArchives = flags.ExtractArchives.Trim().EmptyIfNull().ToList();
        configurationsToBePopulated.ExtractDepth = flags.ExtractDepth;

        PopulatePrivateValues(flags, configurationsToBePopulated, configurationFile);
        PopulateContainersValues(flags, configurationsToBePopulated);
        configurationsToBePopulated.ContainersImagesCacheDirectory = flags.ContainersImagesCacheDirectory.Or(configurationFile.ContainersImagesCacheDirectory).ThrowIfNull(nameof(flags.ContainersImagesCacheDirectory));
    }

    private static void PopulatePrivateValues(
        IScanConfigurationFlags flags,
        ScaResolverConfiguration configurationsToBePopulated,
        IMultiSourceConfiguration configurationFile)
    {
        var privateDependencyType = flags.PrivateDependencyType.Or(configurationFile.PrivateDependencyType);
        var privateDependencyName = flags.PrivateDependencyName.Or(configurationFile.PrivateDependencyName);
        var privateDependencyVersion = flags.PrivateDependencyVersion.Or(configurationFile.PrivateDependencyVersion);

        // The three private dependency values must be given together or not at all. Type Npm and
        // name foo with no version makes both atLeastOneExists and atLeastOneIsEmpty true, so it
        // throws. When none is set, both checks pass without error.
        var atLeastOneExists = !string.IsNullOrWhiteSpace(privateDependencyType) ||
                               !string.IsNullOrWhiteSpace(privateDependencyName) ||
                               !string.IsNullOrWhiteSpace(privateDependencyVersion);
        var atLeastOneIsEmpty = string.IsNullOrWhiteSpace(privateDependencyType) ||
                                string.IsNullOrWhiteSpace(privateDependencyName) ||
                                string.IsNullOrWhiteSpace(privateDependencyVersion);

        if (atLeastOneExists && atLeastOneIsEmpty)
        {
            throw new ArgumentException("Invalid combination of flags, when any of the flags --private-dependency-type, --private-dependency-name or --private-dependency-version is set, the other flags are mandatory");
        }

        // Nulls become empty strings, so these three fields are never null after this method
        // returns.
        configurationsToBePopulated.PrivateDependencyType = privateDependencyType ?? string.Empty;
        configurationsToBePopulated.PrivateDependencyName = privateDependencyName ?? string.Empty;
        configurationsToBePopulated.PrivateDependencyVersion = privateDependencyVersion ?? string.Empty;
    }

    private static void PopulateContainersValues(
        IScanConfigurationFlags flags,
        ScaResolverConfiguration configurationsToBePopulated)
    {
        var enableContainerScan = flags.EnableContainerScan;
        // Container settings come only from flags.
        var images = flags.ContainersImages.Trim().EmptyIfNull().ToList();

        // Images need --scan-containers, but enabling the container scan without any images is
        // allowed.
        if (!enableContainerScan && images.Count > 0)
        {
            throw new ArgumentException("Invalid combination of flags, when the flag --images is set, the flag --scan-containers is mandatory");
        }
        configurationsToBePopulated.EnableContainerScan = enableContainerScan;
        configurationsToBePopulated.ContainersImages = images;
    }

}
