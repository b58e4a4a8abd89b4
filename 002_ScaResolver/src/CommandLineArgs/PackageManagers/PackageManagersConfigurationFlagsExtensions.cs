/*
 * Builds the package-manager part of the configuration: Python version, extra arguments per
 * package manager, Gradle scope and module lists, the NuGet CLI path, Ivy report settings, the
 * .netrc path and extra manifest patterns. The argument and manifest-pattern dictionaries are
 * created here before the helpers on ScaResolverConfiguration add to them, because those helpers
 * call Add on the existing dictionary. The NuGet lookup reads ScanPath from the configuration
 * being populated, so the scan flags must already have been handled when this runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Peldera.Infra;
using Peldera.SourceResolver.Infrastructure;
using ScaResolver.Configuration;
using ScaResolver.Utils;

namespace ScaResolver.CommandLineArgs.PackageManagers;

public static class PackageManagersConfigurationFlagsExtensions
{
    public static void HandlePackageManagersConfigurationFlags(
        this IPackageManagersConfigurationFlags flags,
        ScaResolverConfiguration configurationsToBePopulated,
        IScaResolverConfiguration configurationFile,
        IFileSystem fileSystem)
    {
        configurationsToBePopulated.PythonVersion =
            flags.PythonVersion.Or(configurationFile.PythonVersion).Or(null);
        
        // The dictionary starts empty, and each DependencyType below is used once, so Add never
        // meets a duplicate key. Null or empty parameter strings add no entry.
        configurationsToBePopulated.AdditionalScanArguments = new Dictionary<DependencyType, string>();
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.BowerAdditionalParameters, DependencyType.BOWER);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.ComposerAdditionalParameters, DependencyType.COMPOSER);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.GradleAdditionalParameters, DependencyType.GRADLE);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.LernaAdditionalParameters, DependencyType.LERNA);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.MavenAdditionalParameters, DependencyType.MAVEN);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.NpmAdditionalParameters, DependencyType.NPM);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.NugetAdditionalParameters, DependencyType.NUGET);
        // Pip parameters are stored under the PYTHON key.
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.PipAdditionalParameters, DependencyType.PYTHON);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.SbtAdditionalParameters, DependencyType.SBT);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.YarnAdditionalParameters, DependencyType.YARN);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.IvyAdditionalParameters, DependencyType.IVY);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.CocoaPodsAdditionalParameters, DependencyType.COCOAPODS);
        configurationsToBePopulated.AdditionalPackageManagerParameters(flags.PoetryAdditionalParameters, DependencyType.POETRY);

        // The Gradle scope and module lists come only from flags. The file has no fallback for
        // them.
        configurationsToBePopulated.GradleDevDependenciesScopes = flags.GradleDevDependenciesScopes.Trim().EmptyIfNull().ToList();
        configurationsToBePopulated.GradlePluginDependenciesScopes = flags.GradlePluginDependenciesScopes.Trim().EmptyIfNull().ToList();
        configurationsToBePopulated.GradleIncludeScopes = flags.GradleIncludeScopes.Trim().EmptyIfNull().ToList();
        configurationsToBePopulated.GradleExcludedScopes = flags.GradleExcludedScopes.Trim().EmptyIfNull().ToList();
        configurationsToBePopulated.GradleModulesToIgnore = flags.GradleModulesToIgnore.Trim().EmptyIfNull().ToList();
        configurationsToBePopulated.GradleModulesToInclude = flags.GradleModulesToInclude.Trim().EmptyIfNull().ToList();
        // LookupNugetCli is an argument, so it runs and enumerates the scan directory even when a
        // flag or file value is present.
        configurationsToBePopulated.NugetCliPath = flags.NugetCliPath.Or(configurationFile.NugetCliPath)
            .Or(LookupNugetCli(configurationsToBePopulated.ScanPath, fileSystem));
        // The pipdeptree and Graphviz versions are read only from the file.
        configurationsToBePopulated.PipDepTreeVersion = configurationFile.PipDepTreeVersion;
        configurationsToBePopulated.GraphvizVersion = configurationFile.GraphvizVersion;
        SetupIvyFlags(flags, configurationsToBePopulated);
        configurationsToBePopulated.NetRcPath = flags.NetRcPath.Or(configurationFile.NetRcPath);
        configurationsToBePopulated.AdditionalManifestPatterns = new Dictionary<string, ICollection<string>>();
        // Keys are lowercased on copy, so two file keys that differ only in case make the second
        // Add throw.
        configurationsToBePopulated.AdditionalPackageManagerManifestPatterns(configurationFile.AdditionalManifestPatterns);
    }

    /// <summary>
    /// Ivy target and report directory form a pair. If either flag is non-empty, both go through
    /// ThrowIfNull before being stored. If neither is set, the two fields are left untouched.
    /// </summary>
    private static void SetupIvyFlags(IPackageManagersConfigurationFlags flags, ScaResolverConfiguration configurationsToBePopulated)
    {
        if (!flags.IvyReportTarget.IsNullOrEmpty() || !flags.IvyReportFilesDir.IsNullOrEmpty())
        {
            configurationsToBePopulated.IvyReportTarget = flags.IvyReportTarget.ThrowIfNull(nameof(flags.IvyReportTarget));
            configurationsToBePopulated.IvyReportFilesDir = flags.IvyReportFilesDir.ThrowIfNull(nameof(flags.IvyReportFilesDir));
        }
    }

    /// <summary>
    /// Returns the first path the file system enumerates under the scan path whose file name equals
    /// nuget.exe, ignoring case. It returns an empty string when there is none.
    /// </summary>
    private static string LookupNugetCli(string scanPath, IFileSystem fileSystem)
    {
        scanPath.ThrowIfNull("ScanPath");
        foreach (var filePath in fileSystem.EnumerateFiles(scanPath, "*.exe"))
        {
            // GetFileName returns null only for null input; ?? keeps Equals from being called on
            // null.
            if ((Path.GetFileName(filePath) ?? string.Empty).Equals("nuget.exe", StringComparison.InvariantCultureIgnoreCase))
                return filePath;
        }

        return string.Empty;
    }
}
