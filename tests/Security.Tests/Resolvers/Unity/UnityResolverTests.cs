/*
 * Checks the Unity resolver on Packages/manifest.json folders, through the host and through the
 * offline program, and checks the package manager client on its own. With a packages-lock.json
 * beside the manifest, the lock's entries supply every package and its children; without one, a
 * package named by a file: reference is read from its bundled package.json for children. Each test
 * writes into a fresh folder, and Dispose releases the host.
 */
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.Unity;
using Security.Tests.Resolvers.Shared;
using Xunit;
using static Security.Tests.ProgramRunner;

namespace Security.Tests.Resolvers.Unity;

/// <summary>Unity (013): Packages/manifest.json with its packages-lock.json, or with bundled package.json files.</summary>
public sealed class UnityResolverTests : IDisposable
{
    private readonly ResolverHost _host = new();
    /// <summary>
    /// xUnit builds one instance per test, so each test gets its own new folder.
    /// </summary>
    private readonly string _folder = ProgramRunner.NewFolder();

    public void Dispose() => _host.Dispose();

    [Fact]
    public async Task LockFile_GivesEveryLockedPackageWithItsChildren()
    {
        // Only a and c are listed in the manifest; b is known only from the lock.
        Write(_folder, "Packages/manifest.json",
            """{ "dependencies": { "com.unity.a": "1.0.0", "com.unity.c": "3.0.0" } }""");
        // Depth 0 marks entries the manifest asks for and depth 1 those pulled in by them; c comes
        // from a builtin source and is still listed.
        Write(_folder, "Packages/packages-lock.json", """
            { "dependencies": {
                "com.unity.a": { "version": "1.0.0", "depth": 0, "source": "registry", "dependencies": { "com.unity.b": "2.0.0" } },
                "com.unity.b": { "version": "2.0.0", "depth": 1, "source": "registry" },
                "com.unity.c": { "version": "3.0.0", "depth": 0, "source": "builtin" } } }
            """);

        // Only the manifest yields a result; the lock beside it is not reported on its own.
        var result = Assert.Single(await _host.Resolve<UnityResolveOptionsAnalyzer>(_folder));

        Assert.Equal("Packages/manifest.json", result.PackageManagerFile);
        Assert.Equal(ResolvingModuleType.Unity, result.ResolvingModuleType);
        Assert.Equal(DependencyResolverStatus.FullResults, result.DependencyResolverStatus);
        var deps = ResolverHost.ByName(result);
        Assert.Equal(["com.unity.a", "com.unity.b", "com.unity.c"], deps.Keys.Order());
        Assert.Equal("1.0.0", deps["com.unity.a"].Id.Version);
        // The dependencies map of a's lock entry gives it the child b, at the version named there.
        Assert.Equal(("com.unity.b", "2.0.0"), (deps["com.unity.a"].Children.Single().Name, deps["com.unity.a"].Children.Single().Version));
        Assert.All(deps.Values, d => Assert.False(d.IsDevelopment));
    }

    [Fact]
    public async Task WithoutLockFile_BundledPackageJsonGivesTheChildren()
    {
        // The file:com.x.embedded value points at a folder under Packages whose package.json is
        // read.
        Write(_folder, "Packages/manifest.json",
            """{ "dependencies": { "com.x.embedded": "file:com.x.embedded", "com.unity.c": "3.0.0" } }""");
        Write(_folder, "Packages/com.x.embedded/package.json",
            """{ "name": "com.x.embedded", "dependencies": { "com.unity.b": "2.0.0" } }""");

        var result = Assert.Single(await _host.Resolve<UnityResolveOptionsAnalyzer>(_folder));

        Assert.Equal(DependencyResolverStatus.FullResults, result.DependencyResolverStatus);
        var deps = ResolverHost.ByName(result);
        Assert.True(deps["com.x.embedded"].IsDirect);
        Assert.True(deps["com.unity.c"].IsDirect);
        // B appears only as the embedded package's dependency, so it is not direct.
        Assert.False(deps["com.unity.b"].IsDirect);
        Assert.Equal("com.unity.b", deps["com.x.embedded"].Children.Single().Name);
    }

    [Fact]
    public async Task ManifestWithoutDependencies_GivesAnEmptyResult()
    {
        // With no dependencies key the manifest still gets one result, holding nothing.
        Write(_folder, "Packages/manifest.json", """{ "scopedRegistries": [] }""");

        var result = Assert.Single(await _host.Resolve<UnityResolveOptionsAnalyzer>(_folder));

        Assert.Equal("Packages/manifest.json", result.PackageManagerFile);
        Assert.Empty(ResolverHost.ByName(result));
    }

    [Fact]
    public void Program_ResolvesAManifestWithItsLockFile_AndOneWithoutDependencies()
    {
        Write(_folder, "Game/Packages/manifest.json",
            """{ "dependencies": { "com.unity.textmeshpro": "3.0.6", "com.unity.ugui": "1.0.0" } }""");
        // Entries at depth 0 are direct; ugui is both direct and textmeshpro's child, one node with its own child.
        Write(_folder, "Game/Packages/packages-lock.json", """
            { "dependencies": {
                "com.unity.modules.ui": { "version": "1.0.0", "depth": 1, "source": "builtin", "dependencies": {} },
                "com.unity.textmeshpro": { "version": "3.0.6", "depth": 0, "source": "registry", "dependencies": { "com.unity.ugui": "1.0.0" } },
                "com.unity.ugui": { "version": "1.0.0", "depth": 0, "source": "builtin", "dependencies": { "com.unity.modules.ui": "1.0.0" } } } }
            """);
        Write(_folder, "Empty/Packages/manifest.json", """{ "scopedRegistries": [] }""");

        // DependencyLines holds the printed lines of each manifest, keyed by relative path.
        var results = OfflineRun.Offline(_folder).DependencyLines;

        var game = results["Game/Packages/manifest.json"];
        Assert.Equal("FullResults", game.Status);
        // Each line is name:version, then "direct" for a depth 0 entry, then its children in
        // brackets; modules.ui is at depth 1, so it has no direct mark.
        Assert.Equal(["com.unity.modules.ui:1.0.0 []", "com.unity.textmeshpro:3.0.6 direct [com.unity.ugui:1.0.0]",
            "com.unity.ugui:1.0.0 direct [com.unity.modules.ui:1.0.0]"], game.Dependencies);
        Assert.Empty(results["Empty/Packages/manifest.json"].Dependencies);
    }

    [Fact]
    public async Task Client_ReadsManifestAndLockAndIgnoresMissingFiles()
    {
        // The client is built on the real file system and called directly, without the analyzer.
        var client = new Peldera.SourceResolver.Unity.DependencyResolution.UnityPackageManagerClient(new System.IO.Abstractions.FileSystem());
        Write(_folder, "manifest.json", """{ "dependencies": { "a": "1" } }""");
        Write(_folder, "packages-lock.json", """{ "dependencies": { "a": { "version": "1" } } }""");

        Assert.Equal("1", (await client.Resolve(_folder, "manifest.json"))["a"]);
        // An entry without a dependencies key gives an empty children list rather than null.
        Assert.Empty((await client.ResolveLock(_folder, "packages-lock.json"))["a"].Dependencies);
        // Missing files give an empty map instead of an exception.
        Assert.Empty(await client.Resolve(_folder, "missing.json"));
        Assert.Empty(await client.ResolveTransitive(_folder, "missing/package.json"));
    }
}
