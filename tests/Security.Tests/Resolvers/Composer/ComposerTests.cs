/*
 * Checks the Composer resolver in two ways: by feeding three hand-written "composer show" outputs
 * straight into the dependency provider, and by running the whole program offline over a scanned
 * folder. The unit test parses the tree, the production-only list and the full list into one
 * ComposerCommandResults. It then hands each tree root to ComposerDependenciesProvider inside
 * ResolverHost.OldTree and compares a sorted one-line summary of every node. The program test
 * writes three path packages and two projects, one valid and one with broken JSON, and reads each
 * manifest's status and summary from the offline run.
 */
using Peldera.SourceResolver.Composer.Models;
using Peldera.SourceResolver.Composer.Services;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.Services;
using Security.Tests.Resolvers.Shared;
using Xunit;
using static Security.Tests.ProgramRunner;
using static Security.Tests.Resolvers.OfflineRun;

namespace Security.Tests.Resolvers.Composer;

/// <summary>
/// Composer (015): the JSON of "composer show" turned into a tree, and projects resolved by the
/// program with Debian's composer and php-cli from a local path repository (Packagist is off).
/// </summary>
public sealed class ComposerTests
{
    // As printed by composer 2.5 for the project of the program test below.
    private const string Tree = """
        {"installed": [
          {"name": "demo/alpha", "version": "1.0.0", "description": null, "requires": [{"name": "demo/beta", "version": "^2.0"}]},
          {"name": "demo/gamma", "version": "0.3.0", "description": null}
        ]}
        """;
    /// <summary>
    /// Production-only list: gamma is missing here but present in All, and gamma is the only node
    /// the expected summary marks " dev".
    /// </summary>
    private const string NoDev = """
        {"installed": [
          {"name": "demo/alpha", "direct-dependency": true, "version": "1.0.0"},
          {"name": "demo/beta", "direct-dependency": false, "version": "2.1.0"}
        ]}
        """;
    /// <summary>
    /// Full list including development packages; beta's "2.1.0" here is the version the expected
    /// summary gives it.
    /// </summary>
    private const string All = """
        {"installed": [
          {"name": "demo/alpha", "direct-dependency": true, "version": "1.0.0"},
          {"name": "demo/beta", "direct-dependency": false, "version": "2.1.0"},
          {"name": "demo/gamma", "direct-dependency": true, "version": "0.3.0"}
        ]}
        """;

    [Fact]
    public void ShowOutputsGiveTreeVersionsAndDevelopmentFlags()
    {
        // IsJsonObject is true for this object and false for a bare array in the empty-input test
        // below.
        var json = new JsonParser();
        Assert.True(json.IsJsonObject(Tree));
        var results = new ComposerCommandResults
        {
            DependenciesTree = json.ParseString<ComposerShowOutput>(Tree).Dependencies,
            ProdDependencies = json.ParseString<ComposerShowOutput>(NoDev).Dependencies,
            AllDependencies = json.ParseString<ComposerShowOutput>(All).Dependencies,
        };
        // One dictionary is passed to every ResolveDependency call in the loop, so all roots of
        // the tree share it.
        var extracted = new Dictionary<ResolvedDependencyId, ResolvedDependencyV2>();

        // Each node becomes "name version", then " direct" and " dev" when flagged, then its
        // children's names in brackets; ordinal sorting makes the comparison independent of the
        // order nodes come back in, e.g. gamma gives "demo/gamma 0.3.0 direct dev []".
        var deps = ResolverHost.OldTree(service =>
            {
                foreach (var dependency in results.DependenciesTree)
                {
                    // Only the roots of DependenciesTree are walked here, so beta is reached only
                    // as alpha's requirement.
                    new ComposerDependenciesProvider().ResolveDependency(dependency, results, service, extracted);
                }
            }).Dependencies
            .Select(d => $"{d.Id.Name} {d.Id.Version}{(d.IsDirect ? " direct" : "")}{(d.IsDevelopment ? " dev" : "")} [{string.Join(",", d.Children.Select(c => c.Name))}]")
            .OrderBy(d => d, StringComparer.Ordinal);
        // beta's version comes from the installed list, not from alpha's "^2.0" requirement.
        Assert.Equal(new[] { "demo/alpha 1.0.0 direct [demo/beta]", "demo/beta 2.1.0 []", "demo/gamma 0.3.0 direct dev []" }, deps);
    }

    [Fact]
    public void NothingInstalledReadsAsAnEmptyTree()
    {
        // An empty "installed" array gives an empty dependency list, not an error.
        var output = new JsonParser().ParseString<ComposerShowOutput>("{\"installed\": []}");
        Assert.Empty(output.Dependencies);
        Assert.False(new JsonParser().IsJsonObject("[]"));
    }

    [Fact]
    public void OfflineInstallsFromAPathRepositoryAndReportsABrokenComposerJson()
    {
        // The packages go under root/pkgs while only root/scan is handed to the program, so the
        // package manifests lie outside what is scanned.
        var root = ProgramRunner.NewFolder();
        Write(root, "pkgs/alpha/composer.json", """{"name": "demo/alpha", "version": "1.0.0", "require": {"demo/beta": "^2.0"}}""");
        Write(root, "pkgs/beta/composer.json", """{"name": "demo/beta", "version": "2.1.0"}""");
        Write(root, "pkgs/gamma/composer.json", """{"name": "demo/gamma", "version": "0.3.0"}""");
        var scan = Path.Combine(root, "scan");
        Write(scan, "app/composer.json", """
            {
              "name": "demo/app",
              "repositories": [{"packagist.org": false}, {"type": "path", "url": "../../pkgs/*", "options": {"symlink": false}}],
              "require": {"demo/alpha": "^1.0"},
              "require-dev": {"demo/gamma": "*"}
            }
            """);
        // A trailing comma and no closing brace.
        Write(scan, "broken/composer.json", "{\n  \"require\": {\"demo/alpha\": \"^1.0\",}\n");

        // HOME points inside the test folder, so Composer's per-user files land there and not in
        // the real home.
        var (exitCode, output, results) = Offline(scan, DebianToolsEnvironment(new Dictionary<string, string> { ["HOME"] = Path.Combine(root, "home") }));

        // The run's output becomes the failure message if the exit code is not zero.
        Assert.True(exitCode == 0, output);
        var app = results["app/composer.json"];
        Assert.Equal(("FullResults", "Composer"), (app.Status, app.ModuleType));
        // The same summaries as the unit test above, now produced from a real install.
        Assert.Equal(new[] { "demo/alpha 1.0.0 direct [demo/beta]", "demo/beta 2.1.0 []", "demo/gamma 0.3.0 direct dev []" }, app.All());
        // Nothing was installed, so the resolver ran "composer install" itself.
        Assert.True(Directory.Exists(Path.Combine(scan, "app/vendor/demo/beta")));

        var broken = results["broken/composer.json"];
        Assert.Equal(("FailedToResolve", "Composer"), (broken.Status, broken.ModuleType));
        // The broken manifest fails on its own while the run as a whole still exits with 0.
        Assert.Contains("Failed to install Composer dependencies", broken.Message);
    }
}
