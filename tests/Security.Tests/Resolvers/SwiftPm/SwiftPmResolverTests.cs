/*
 * Checks the SwiftPM resolver against folders of Package.swift and Package.resolved files, both
 * through the in-process host and through the whole offline program. The host tests write files
 * into the shared folder, resolve them with the SwiftPM analyzer and key the results by relative
 * file path, while the fake executor supplies the swift tool's output and records each command
 * run. A lone lock file is read with no command, but a lock beside a manifest is set aside and the
 * manifest is resolved from the tool's JSON tree. The program test runs the real command line with
 * the swift stub folder first on PATH and reads its printed output.
 */
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.SwiftPm;
using Security.Tests.Resolvers.Shared;
using Xunit;
using static Security.Tests.ProgramRunner;
using static Security.Tests.Resolvers.OfflineRun;

namespace Security.Tests.Resolvers.SwiftPm;

/// <summary>
/// SwiftPM (020): Package.swift through `swift package show-dependencies --format json`, and a lone
/// Package.resolved (format 1 or 2) by the lock parser.
/// </summary>
public sealed class SwiftPmResolverTests : FakeExecutorResolverTests
{
    [Fact]
    public async Task LockFiles_V1AndV2_GiveEveryPinAsDirect()
    {
        // Format 1 nests the pins under "object" and names each by "package" and "repositoryURL";
        // one pin carries a version, the other only a branch.
        Write(_folder, "v1/Package.resolved", """
            { "object": { "pins": [
              { "package": "Leaf", "repositoryURL": "https://github.com/acme/Leaf.git", "state": { "branch": null, "revision": "a1", "version": "1.4.0" } },
              { "package": "Dev", "repositoryURL": "https://git.example.org/dev.git", "state": { "branch": "develop", "revision": "b2", "version": null } } ] },
              "version": 1 }
            """);
        // Format 2 keeps the pins at the top level and names them by "identity" and "location"
        // instead.
        Write(_folder, "v2/Package.resolved", """
            { "pins": [ { "identity": "util", "kind": "remoteSourceControl", "location": "https://github.com/acme/Util", "state": { "revision": "c3", "version": "2.1.0" } } ],
              "version": 2 }
            """);

        // ToDictionary throws on a repeated key, so each Package.resolved must give exactly one
        // result.
        var results = (await _host.Resolve<SwiftPmResolveOptionsAnalyzer>(_folder)).ToDictionary(r => r.PackageManagerFile);

        var v1 = results["v1/Package.resolved"];
        Assert.Equal((DependencyResolverStatus.FullResults, ResolvingModuleType.SwiftPm), (v1.DependencyResolverStatus, v1.ResolvingModuleType));
        var deps = ResolverHost.ByName(v1);
        // A GitHub URL becomes owner:repository with the .git suffix dropped, so Leaf is found as
        // acme:Leaf.
        Assert.Equal("1.4.0", deps["acme:Leaf"].Id.Version);
        // A branch pin has no version, so the branch is used; a URL off GitHub is its own name.
        Assert.Equal("develop", deps["https://git.example.org/dev.git"].Id.Version);
        // A lone lock has no parent links, so the test expects every pin of it to be marked
        // direct.
        Assert.All(deps.Values, d => Assert.True(d.IsDirect));
        // This URL has no .git suffix and still gives acme:Util; the "util" identity field does
        // not become the name.
        Assert.Equal("2.1.0", ResolverHost.ByName(results["v2/Package.resolved"])["acme:Util"].Id.Version);
        // Reading lone lock files needs no swift tool, so the executor must have recorded no
        // command.
        Assert.Empty(_executor.Commands);
    }

    [Fact]
    public async Task LockFile_OfFormatThree_KeepsTopLevelPinsAndAnUnreadableOneFails()
    {
        // Format 3 keeps its pins at the top level, as format 2 does.
        Write(_folder, "v3/Package.resolved", """
            { "pins": [ { "identity": "util", "location": "https://github.com/acme/Util", "state": { "version": "2.1.0" } } ], "version": 3 }
            """);
        // Here the version is a string, which the parser cannot read; the file still gets a
        // result, marked partial, and its message names Package.resolved.
        Write(_folder, "odd/Package.resolved", """{ "pins": [], "version": "two" }""");

        var results = (await _host.Resolve<SwiftPmResolveOptionsAnalyzer>(_folder)).ToDictionary(r => r.PackageManagerFile);

        Assert.Equal(DependencyResolverStatus.FullResults, results["v3/Package.resolved"].DependencyResolverStatus);
        Assert.Equal(["acme:Util"], ResolverHost.ByName(results["v3/Package.resolved"]).Keys);
        var odd = results["odd/Package.resolved"];
        Assert.Equal(DependencyResolverStatus.PartialResults, odd.DependencyResolverStatus);
        Assert.Contains("Package.resolved", odd.Message);
    }

    [Fact]
    public async Task Manifest_ReadsTheToolReportAndSkipsTheLockBesideIt()
    {
        // The manifest names one target, App, which the resolver is expected to turn into a
        // Sources/App folder before the tool runs.
        Write(_folder, "app/Package.swift", "let package = Package(name: \"App\", targets: [ .target(name: \"App\") ])\n");
        // A lock beside a manifest is not read on its own; it is reported as ShouldNotBeResolved.
        Write(_folder, "app/Package.resolved", """{ "pins": [], "version": 2 }""");
        // Progress lines come before the JSON body, so the resolver must pick the JSON out of
        // mixed output; the root node is the app itself and its dependencies are the direct ones.
        _executor.Answer("show-dependencies", """
            Fetching https://github.com/acme/Core.git
            Computing version for https://github.com/acme/Core.git
            {
              "name": "app", "url": "/src/app", "version": "unspecified",
              "dependencies": [
                {
                  "name": "core", "url": "https://github.com/acme/Core.git", "version": "3.0.0",
                  "dependencies": [
                    { "name": "legit-util", "url": "https://github.com/acme/legit-util.git", "version": "2.1.0", "dependencies": [] }
                  ]
                }
              ]
            }
            """);

        _host.SetContexts(_folder);
        var results = (await _host.Resolve<SwiftPmResolveOptionsAnalyzer>(_folder)).ToDictionary(r => r.PackageManagerFile);

        Assert.Equal(DependencyResolverStatus.ShouldNotBeResolved, results["app/Package.resolved"].DependencyResolverStatus);
        var app = results["app/Package.swift"];
        // The resolver's message is passed as the failure text, so a failing run shows why it
        // failed.
        Assert.True(app.DependencyResolverStatus == DependencyResolverStatus.FullResults, app.Message);
        var deps = ResolverHost.ByName(app);
        Assert.True(deps["acme:Core"].IsDirect);
        // A "git" inside the repository name does not end it.
        Assert.False(deps["acme:legit-util"].IsDirect);
        // The child keeps the name and version the tool reported under core, acme:legit-util at
        // 2.1.0.
        Assert.Equal(("acme:legit-util", "2.1.0"), (deps["acme:Core"].Children.Single().Name, deps["acme:Core"].Children.Single().Version));
        // Target folders the manifest names are made before the tool runs.
        Assert.True(Directory.Exists(Path.Combine(_folder, "app", "Sources", "App")));

        // Exit code 127 is the shell's "command not found"; with the version check failing that
        // way, the same manifest resolves to SwiftPmNotAvailable.
        _executor.Answer("swift package --version", "", exitCode: 127);
        var missing = (await _host.Resolve<SwiftPmResolveOptionsAnalyzer>(_folder)).Single(r => r.PackageManagerFile == "app/Package.swift");
        Assert.Equal(DependencyResolverStatus.SwiftPmNotAvailable, missing.DependencyResolverStatus);
    }

    /// <summary>`offline -s DIR` with the swift stand-in (stubs/swift) on PATH.</summary>
    [Fact]
    public void Program_ResolvesPackageSwiftAndALonePackageResolved()
    {
        // Core sits outside the scanned project folder and is referenced by its local path, so
        // that path becomes its name.
        var root = ProgramRunner.NewFolder();
        var core = Path.Combine(root, "packages", "core");
        Write(core, "Package.swift",
            "let package = Package(name: \"Core\", dependencies: [ .package(url: \"https://github.com/acme/Util.git\", from: \"2.0.0\") ])\n");
        var project = Path.Combine(root, "project");
        // The $$ raw string keeps single braces literal while {{core}} inserts the local path.
        Write(project, "app/Package.swift", $$"""
            let package = Package(name: "App",
                dependencies: [
                    .package(url: "https://github.com/acme/Leaf.git", from: "1.0.0"),
                    .package(url: "{{core}}", branch: "main"),
                ],
                targets: [ .target(name: "App", dependencies: ["Leaf", "Core"]) ])
            """);
        // Core is pinned by branch main with no version, and util is pinned even though only core
        // asks for it.
        Write(project, "app/Package.resolved", $$"""
            { "pins": [
              { "identity": "leaf", "location": "https://github.com/acme/Leaf.git", "state": { "revision": "a1", "version": "1.4.0" } },
              { "identity": "core", "location": "{{core}}", "state": { "branch": "main", "revision": "b2" } },
              { "identity": "util", "location": "https://github.com/acme/Util.git", "state": { "revision": "c3", "version": "2.1.0" } } ],
              "version": 2 }
            """);
        Write(project, "lock/Package.resolved", """
            { "object": { "pins": [ { "package": "Leaf", "repositoryURL": "https://github.com/acme/Leaf.git", "state": { "version": "1.4.0" } } ] }, "version": 1 }
            """);
        // The harmless mistake: a Package.resolved of a version the parser does not know.
        Write(project, "odd/Package.resolved", """{ "pins": [], "version": "next" }""");

        // PATH is replaced so that the swift stub is found before any installed swift.
        var run = Offline(project, new Dictionary<string, string>
        {
            ["PATH"] = PathWithStubFirst("swift")
        });

        var app = run.Manifest("app/Package.swift");
        Assert.True(Status(app) == "FullResults", run.Output);
        Assert.Equal("SwiftPm", (string)app["ResolvingModuleType"]!);
        var deps = Dependencies(app);
        // Keys are name@version: the local package uses its path and branch, GitHub packages use
        // owner:repository; ordinal ordering keeps the comparison free of culture rules.
        Assert.Equal([$"{core}@main", "acme:Leaf@1.4.0", "acme:Util@2.1.0"], deps.Keys.Order(StringComparer.Ordinal));
        Assert.True((bool)deps[$"{core}@main"]["IsDirect"]!);
        Assert.False((bool)deps[$"{core}@main"]["IsDevelopment"]!);
        // Util comes in through core's own manifest, so it is core's child and not direct.
        Assert.Equal(["acme:Util@2.1.0"], Children(deps[$"{core}@main"]));
        Assert.False((bool)deps["acme:Util@2.1.0"]["IsDirect"]!);
        Assert.Equal("ShouldNotBeResolved", Status(run.Manifest("app/Package.resolved")));

        // The lone format 1 lock gives its single pin.
        Assert.Equal(["acme:Leaf@1.4.0"], Dependencies(run.Manifest("lock/Package.resolved")).Keys);
        var odd = run.Manifest("odd/Package.resolved");
        Assert.Equal("PartialResults", Status(odd));
        // The unreadable lock gets partial status and an empty dependency list.
        Assert.Empty(Dependencies(odd));
    }
}
