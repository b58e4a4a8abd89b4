/*
 * Covers the CPAN resolver behind the SCA_CPAN_ENABLED flag at three levels: CpanTreeRow.Parse on
 * indented "carton tree" text, the options analyzer choosing manifests with the flag off and on,
 * and a full offline run. For the run, Mirror builds a minimal CPAN mirror on disk, with author
 * tarballs plus a gzipped 02packages index, and carton reads it through PERL_CARTON_MIRROR. Two
 * cpanfiles are scanned, one with a snapshot beside it and one without. With the flag off the run
 * yields no results; with it on both cpanfiles give the same tree.
 */
using System.Formats.Tar;
using System.IO.Compression;
using Peldera.Logging.Logger;
using Peldera.SourceResolver.Cpan;
using Peldera.SourceResolver.Cpan.Model;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Xunit;
using static Security.Tests.ProgramRunner;
using static Security.Tests.Resolvers.OfflineRun;
using IFileSystem = System.IO.Abstractions.IFileSystem;

namespace Security.Tests.Resolvers.Cpan;

/// <summary>
/// CPAN (007), behind the SCA_CPAN_ENABLED flag: the "carton tree" parser, the flag, and cpanfiles
/// resolved by the program with Debian's carton from a snapshot and from a local mirror.
/// </summary>
public sealed class CpanTests
{
    /// <summary>
    /// A carton snapshot for the same three distributions the mirror holds; ExtUtils::MakeMaker
    /// appears only as a requirement and is absent from the expected results.
    /// </summary>
    private const string Snapshot = """
        # carton snapshot format: version 1.0
        DISTRIBUTIONS
          Alpha-1.0
            pathname: L/LO/LOCAL/Alpha-1.0.tar.gz
            provides:
              Alpha 1.0
            requirements:
              Beta 2.0
              ExtUtils::MakeMaker 0
          Beta-2.0
            pathname: L/LO/LOCAL/Beta-2.0.tar.gz
            provides:
              Beta 2.0
            requirements:
              ExtUtils::MakeMaker 0
          Gamma-0.5
            pathname: L/LO/LOCAL/Gamma-0.5.tar.gz
            provides:
              Gamma 0.5
            requirements:
              ExtUtils::MakeMaker 0

        """;

    /// <summary>
    /// Alpha with a minimum of 1.0 and Gamma with any version; these two are the nodes marked
    /// direct in the expected results.
    /// </summary>
    private const string Cpanfile = "requires 'Alpha', '1.0';\nrequires 'Gamma';\n";

    [Fact]
    public void TreeOutputGivesNamesVersionsAndDepth()
    {
        // As the expected tuples show, name and version come from the distribution in parentheses,
        // split before its version: "  Foo::Bar (Foo-Bar-1.23)" gives Foo-Bar, 1.23, and depth 2
        // from its two leading spaces.
        var rows = CpanTreeRow.Parse("Alpha (Alpha-1.0)\n Beta (Beta-2.0)\n  Foo::Bar (Foo-Bar-1.23)\nGamma (Gamma-0.5)\n");

        Assert.Equal(new[] { ("Alpha", "1.0", 0), ("Beta", "2.0", 1), ("Foo-Bar", "1.23", 2), ("Gamma", "0.5", 0) },
            rows.Select(r => (r.Name, r.Version, r.Hierarchy)));
    }

    [Fact]
    public async Task FlagDecidesWhetherCpanfilesAreResolved()
    {
        // b/Makefile.PL is expected in neither pass; only the cpanfile and its snapshot in a are
        // taken when the flag is on.
        var paths = new[] { "a/cpanfile", "a/cpanfile.snapshot", "b/Makefile.PL" };
        foreach (var enabled in new[] { false, true })
        {
            // A fresh service scope per pass, with the flag switched on only in the second; the
            // using disposes it at the end of each iteration.
            using var services = new ResolverServices(enabled ? new[] { "SCA_CPAN_ENABLED" } : []).Begin();
            // The store records what the analyzer stores, so its Stored list can be compared with
            // the configuration keys.
            var store = new ResolverServices.ManifestStore();
            var analyzer = new CpanResolveOptionsAnalyzer(LogManager.GetLogger(typeof(CpanTests)), services.Resolve<IExecutionTimeCollector>(),
                services.Resolve<IScanArgumentsProvider>(), store, services.Resolve<IFileSystem>(), services.Resolve<IFeatureFlagsProvider>());

            var configuration = await analyzer.GenerateResolveOptions(paths, ProgramRunner.NewFolder());

            // With the flag off nothing is configured and nothing is stored.
            var expected = enabled ? new[] { "a/cpanfile", "a/cpanfile.snapshot" } : [];
            Assert.Equal(expected, configuration.FileResolveConfigurations.Keys.OrderBy(k => k));
            Assert.Equal(expected, store.Stored);
        }
    }

    /// <summary>A folder in CPAN's layout with Alpha 1.0 (requires Beta), Beta 2.0 and Gamma 0.5.</summary>
    private static string Mirror(string root)
    {
        var mirror = Path.Combine(root, "mirror");
        var authors = Path.Combine(mirror, "authors/id/L/LO/LOCAL");
        Directory.CreateDirectory(authors);
        var index = new List<string>();
        // Each tuple is name, version and the body of PREREQ_PM; only Alpha requires anything
        // (Beta 2.0).
        foreach (var (name, version, requires) in new[] { ("Alpha", "1.0", "'Beta' => '2.0'"), ("Beta", "2.0", ""), ("Gamma", "0.5", "") })
        {
            // Distributions are built under root/build, outside the mirror, and only their
            // tarballs go into it.
            var dist = Path.Combine(root, "build", $"{name}-{version}");
            Write(dist, $"lib/{name}.pm", $"package {name};\nour $VERSION = '{version}';\n1;\n");
            Write(dist, "Makefile.PL", $"use ExtUtils::MakeMaker;\nWriteMakefile(NAME => '{name}', VERSION => '{version}', PREREQ_PM => {{ {requires} }});\n");
            using (var archive = new GZipStream(File.Create(Path.Combine(authors, $"{name}-{version}.tar.gz")), CompressionLevel.Fastest))
            {
                // With the base directory included, every file sits under "Name-version/" inside
                // the tarball.
                TarFile.CreateFromDirectory(dist, archive, includeBaseDirectory: true);
            }

            // An index entry is "package version path" with the path relative to authors/id, e.g.
            // "Alpha 1.0 L/LO/LOCAL/Alpha-1.0.tar.gz".
            index.Add($"{name} {version} L/LO/LOCAL/{name}-{version}.tar.gz");
        }

        Directory.CreateDirectory(Path.Combine(mirror, "modules"));
        // The using var closes the gzip stream when the method returns, so the index is complete
        // before the caller starts carton.
        using var packages = new StreamWriter(new GZipStream(File.Create(Path.Combine(mirror, "modules/02packages.details.txt.gz")), CompressionLevel.Fastest));
        // The header's Line-Count is the number of entries (3 here), and a blank line separates
        // the header from them.
        packages.Write($"File:         02packages.details.txt\nColumns:      package name, version, path\nLine-Count:   {index.Count}\n\n{string.Join("\n", index)}\n");
        return mirror;
    }

    [Fact]
    public void OfflineResolvesFromSnapshotAndFromLocalMirrorOnlyWithTheFlag()
    {
        var root = ProgramRunner.NewFolder();
        var scan = Path.Combine(root, "scan");
        Write(scan, "snapshot/cpanfile", Cpanfile);
        Write(scan, "snapshot/cpanfile.snapshot", Snapshot);
        Write(scan, "install/cpanfile", Cpanfile);
        var environment = new Dictionary<string, string>
        {
            ["HOME"] = Path.Combine(root, "home"),
            ["PERL_CARTON_MIRROR"] = "file://" + Mirror(root),
        };

        // The flag off is the default: the manifests are left unresolved.
        var (exitCode, output, results) = Offline(scan, DebianToolsEnvironment(environment));
        Assert.True(exitCode == 0, output);
        // With the flag off the results hold no entry for any manifest.
        Assert.Empty(results);

        // The same environment and scan folder are reused; only the flag is added.
        environment["SCA_CPAN_ENABLED"] = "true";
        (exitCode, output, results) = Offline(scan, DebianToolsEnvironment(environment));

        Assert.True(exitCode == 0, output);
        // The snapshot file gets its own entry beside the two cpanfiles.
        Assert.Equal(new[] { "install/cpanfile", "snapshot/cpanfile", "snapshot/cpanfile.snapshot" }, results.Keys.OrderBy(k => k));
        foreach (var manifest in new[] { "install/cpanfile", "snapshot/cpanfile" })
        {
            Assert.Equal(("FullResults", "Cpan"), (results[manifest].Status, results[manifest].ModuleType));
            Assert.Equal(new[] { "Alpha 1.0 direct [Beta]", "Beta 2.0 []", "Gamma 0.5 direct []" }, results[manifest].All());
        }

        // The snapshot beside a cpanfile is read through that cpanfile.
        Assert.Equal("ShouldNotBeResolved", results["snapshot/cpanfile.snapshot"].Status);
        // Without a snapshot, "carton install" ran from the mirror and wrote one.
        Assert.True(File.Exists(Path.Combine(scan, "install/cpanfile.snapshot")));
    }
}
