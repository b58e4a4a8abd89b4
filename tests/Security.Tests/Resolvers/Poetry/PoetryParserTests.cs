/*
 * Tests three parts of the Poetry resolver on their own: the row parser for "poetry show --tree"
 * output, the version parser for plain "poetry show" output, and the options analyzer that decides
 * which pyproject.toml files Poetry takes. The two parser tests feed literal tool output straight
 * in. The analyzer test builds infrastructure services through ResolverServices, whose Begin has
 * to run in the test's own async flow before the analyzer is used, and records the manifests it
 * stores in a ManifestStore.
 */
using Peldera.Logging.Logger;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Poetry;
using Peldera.SourceResolver.Poetry.Models;
using Peldera.SourceResolver.Poetry.Services;
using Xunit;
using IFileSystem = System.IO.Abstractions.IFileSystem;
using static Security.Tests.ProgramRunner;

namespace Security.Tests.Resolvers.Poetry;

/// <summary>
/// Poetry (029): the "poetry show --tree" and "poetry show" parsers, and which pyproject.toml files
/// the analyzer takes.
/// </summary>
public sealed class PoetryParserTests
{
    [Fact]
    public void TreeOutputInBothDrawingStylesGivesNamesAndDepth()
    {
        // The first line is virtualenv chatter, not a package, and the expected rows show it
        // yields no row; depth comes from the tree prefix, so "├── beta" is 1, "│   └── delta" is
        // 2 and unprefixed lines are 0.
        const string boxes = "Creating virtualenv app-x in /tmp\nalpha 1.0.0 Alpha\n├── beta *\n│   └── delta >=0.1\n└── six >=1.0\ngamma 0.5.0\n";
        // The same tree in ASCII drawing characters, which must give exactly the same rows.
        const string ascii = "alpha 1.0.0 Alpha\n|-- beta *\n|   `-- delta >=0.1\n`-- six >=1.0\ngamma 0.5.0\n";

        foreach (var output in new[] { boxes, ascii })
        {
            var rows = PoetryTextTreeRow.Parse(output);
            // Only names and depths are compared; the version constraints after the names are not
            // checked.
            Assert.Equal(new[] { ("alpha", 0), ("beta", 1), ("delta", 2), ("six", 1), ("gamma", 0) }, rows.Select(r => (r.Name, r.Hierarchy)));
        }
    }

    [Fact]
    public void ShowOutputGivesVersionsAlsoForPackagesNotInstalled()
    {
        // The "(!)" marker sits between name and version; the expected map shows the version is
        // still read, the trailing path or description is dropped, and the "Using python3" line
        // gives no entry.
        const string output = "Using python3 (3.11.2)\nalpha (!) 1.0.0 ../pkgs/alpha\nbeta      2.0.0 Beta package\ngamma (!) 0.5.0\n";

        var versions = new PoetryDependenciesVersionsParserService().ParseDependenciesVersions(output);

        Assert.Equal(new Dictionary<string, string> { ["alpha"] = "1.0.0", ["beta"] = "2.0.0", ["gamma"] = "0.5.0" }, versions);
    }

    [Fact]
    public async Task PyprojectWithoutToolPoetryIsLeftToPip()
    {
        var folder = ProgramRunner.NewFolder();
        // Only app has a [tool.poetry] table and a lock beside it; plain declares a [project]
        // table only.
        Write(folder, "app/pyproject.toml", "[tool.poetry]\nname = \"app\"\n");
        Write(folder, "app/poetry.lock", "");
        Write(folder, "plain/pyproject.toml", "[project]\nname = \"plain\"\nversion = \"1.0\"\n");
        using var services = new ResolverServices().Begin();
        var store = new ResolverServices.ManifestStore();
        var analyzer = new PoetryResolveOptionsAnalyzer(services.Resolve<IFileSystem>(), LogManager.GetLogger(typeof(PoetryParserTests)),
            services.Resolve<IExecutionTimeCollector>(), services.Resolve<IScanArgumentsProvider>(), store, services.Resolve<ICancellationTokenProvider>());

        // The file list is relative to folder, as the source resolver passes it.
        var configuration = await analyzer.GenerateResolveOptions(new[] { "app/poetry.lock", "app/pyproject.toml", "plain/pyproject.toml" }, folder);

        // plain/pyproject.toml gets no configuration at all, while both files of app do.
        Assert.Equal(new[] { "app/poetry.lock", "app/pyproject.toml" }, configuration.FileResolveConfigurations.Keys.OrderBy(k => k));
        var manifest = Assert.IsType<PoetryResolveOptions>(configuration.FileResolveConfigurations["app/pyproject.toml"]);
        // The lock path is made absolute by combining it with the scan folder.
        Assert.Equal((Path.Combine(folder, "app/poetry.lock"), false), (manifest.LockFile, manifest.FileShouldNotBeResolved));
        // The lock file's own entry is only a placeholder.
        Assert.True(((PoetryResolveOptions)configuration.FileResolveConfigurations["app/poetry.lock"]).FileShouldNotBeResolved);
        // All three are stored, the skipped one included.
        Assert.Equal(3, store.Stored.Count);
    }
}
