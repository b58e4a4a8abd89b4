/*
 * Tests npm dependency resolution in two ways. The in-process tests run NpmResolveOptionsAnalyzer
 * through ResolverHost with a FakeCommandExecutor that answers npm commands by their text, while
 * the Program_ tests run the whole offline program with the machine's node and npm. Each test
 * writes package.json files into its own fresh folder, resolves, and checks the status, the
 * dependency keys and the direct, development and child links. The fake's answers are set in the
 * constructor, and some tests override them before creating the host. The recorded Commands show
 * which npm calls were made.
 */
using Peldera.SourceResolver.Npm;
using Peldera.SourceResolver.PackageManagersDomain;
using Security.Tests.Resolvers.Shared;
using Xunit;
using static Security.Tests.ProgramRunner;

namespace Security.Tests.Resolvers.Npm;

/// <summary>
/// npm (025) with npm itself stood in for: the two `npm ls --json` trees (production and with dev)
/// merged into one, and the rules for which package.json files npm resolves.
/// </summary>
public sealed class NpmResolverTests : IDisposable
{
    /// <summary>
    /// The `--omit dev` answer. Here debug pulls in its own ms 2.1.2 while the project uses ms
    /// 2.1.3 directly, so both versions must survive as separate entries. Only debug and its nested
    /// ms carry a resolved URL.
    /// </summary>
    private const string ProductionTree = """
        { "name": "app", "version": "1.0.0", "dependencies": {
            "debug": { "version": "4.3.4", "resolved": "https://registry.npmjs.org/debug/-/debug-4.3.4.tgz",
              "dependencies": { "ms": { "version": "2.1.2", "resolved": "https://registry.npmjs.org/ms/-/ms-2.1.2.tgz" } } },
            "ms": { "version": "2.1.3" } } }
        """;

    /// <summary>
    /// The `--include dev` answer holds everything in ProductionTree plus left-pad. left-pad
    /// appears only here, and it is the one expected to come out as a development dependency.
    /// </summary>
    private const string TreeWithDev = """
        { "name": "app", "version": "1.0.0", "dependencies": {
            "debug": { "version": "4.3.4", "dependencies": { "ms": { "version": "2.1.2" } } },
            "ms": { "version": "2.1.3" },
            "left-pad": { "version": "1.3.0" } } }
        """;

    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own folder and no files
    /// are shared.
    /// </summary>
    private readonly string _folder = ProgramRunner.NewFolder();
    private readonly FakeCommandExecutor _npm;

    public NpmResolverTests()
    {
        // Keys range from whole commands to fragments such as "--omit dev", which tell the two npm
        // ls calls apart. `npm ls -ps` is answered with the test folder's path.
        _npm = new FakeCommandExecutor()
            .Answer("npm --version", "10.9.0")
            .Answer("npm config get package-lock", "true")
            .Answer("npm ls -ps", _folder)
            .Answer("--omit dev", ProductionTree)
            .Answer("--include dev", TreeWithDev);
    }

    public void Dispose()
    {
    }

    [Fact]
    public async Task NpmLsTrees_GiveDirectTransitiveAndDevelopmentDependencies()
    {
        Write(_folder, "package.json",
            """{ "name": "app", "dependencies": { "debug": "^4.3.0", "ms": "^2.1.3" }, "devDependencies": { "left-pad": "^1.3.0" } }""");
        // An existing lock file, even an empty object, makes the resolver read the trees from it
        // instead of generating one, as the assertions below check.
        Write(_folder, "package-lock.json", "{}");
        using var host = new ResolverHost(_npm);

        var results = await host.Resolve<NpmResolveOptionsAnalyzer>(_folder);

        // Resolve returns one result per manifest found, here package.json and the lock file, so
        // each one is picked out by its path.
        var result = results.Single(r => r.PackageManagerFile == "package.json");
        Assert.Equal(ResolvingModuleType.Npm, result.ResolvingModuleType);
        Assert.Equal(DependencyResolverStatus.FullResults, result.DependencyResolverStatus);
        var deps = ResolverHost.ById(result);
        // Keys are name:version, so the nested ms 2.1.2 and the direct ms 2.1.3 are two separate
        // entries.
        Assert.Equal(["debug:4.3.4", "left-pad:1.3.0", "ms:2.1.2", "ms:2.1.3"], deps.Keys.Order());
        Assert.True(deps["debug:4.3.4"].IsDirect);
        Assert.False(deps["debug:4.3.4"].IsDevelopment);
        Assert.Equal("ms:2.1.2", deps["debug:4.3.4"].Children.Single().ToString());
        Assert.False(deps["ms:2.1.2"].IsDirect);
        Assert.True(deps["ms:2.1.3"].IsDirect);
        Assert.True(deps["left-pad:1.3.0"].IsDevelopment);
        Assert.Equal("https://registry.npmjs.org/debug/-/debug-4.3.4.tgz", deps["debug:4.3.4"].AdditionalData.ResolvedUrl);
        // npm 8.15+ checks the registry signatures; the stand-in answers yes.
        Assert.All(deps.Values, d => Assert.True(d.IsNpmVerified));
        // The existing lock file is used: no lock is generated, the trees come from it.
        Assert.DoesNotContain(_npm.Commands, c => c.Contains("install"));
        // The exact flags of the production query are pinned: it reads the lock only, covers all
        // depths and leaves dev packages out.
        Assert.Contains(_npm.Commands, c => c.StartsWith("npm ls --package-lock-only --legacy-peer-deps --json --all --omit dev"));
        // The lock file itself is listed, as a file npm does not resolve on its own.
        Assert.Equal(DependencyResolverStatus.ShouldNotBeResolved,
            results.Single(r => r.PackageManagerFile == "package-lock.json").DependencyResolverStatus);
    }

    [Fact]
    public async Task WithoutLockFile_GeneratesOneFirst_AndAMissingPackageMakesThePartialResult()
    {
        Write(_folder, "package.json", """{ "name": "app", "dependencies": { "debug": "^4.3.0", "nope": "^1.0.0" } }""");
        // Overrides the constructor's answers before the host is built. npm reports nope as
        // missing, with only its requested range, and the dev tree is empty.
        _npm.Answer("--omit dev", """
            { "dependencies": { "debug": { "version": "4.3.4" }, "nope": { "required": "^1.0.0", "missing": true } } }
            """).Answer("--include dev", "{}");
        using var host = new ResolverHost(_npm);

        var result = Assert.Single(await host.Resolve<NpmResolveOptionsAnalyzer>(_folder));

        // With no package-lock.json, a lock is generated first, with lifecycle scripts turned off.
        Assert.Contains(_npm.Commands, c => c.StartsWith("npm install --package-lock-only --legacy-peer-deps --ignore-scripts"));
        Assert.Equal(DependencyResolverStatus.PartialResults, result.DependencyResolverStatus);
        // ByName keys by name only. The missing nope is left out of the dependencies, while the
        // status turns partial.
        Assert.Equal(["debug"], ResolverHost.ByName(result).Keys);
    }

    [Fact]
    public async Task SkipRules_YarnOnlyFolderUnityPackagesAndABrokenPackageJson()
    {
        Write(_folder, "yarnapp/package.json", """{ "dependencies": { "ms": "^2.1.3" } }""");
        Write(_folder, "yarnapp/yarn.lock", "# yarn lockfile v1\n");
        Write(_folder, "Packages/manifest.json", """{ "dependencies": {} }""");
        Write(_folder, "Packages/com.x.tool/package.json", """{ "dependencies": { "ms": "^2.1.3" } }""");
        Write(_folder, "broken/package.json", """{ "dependencies": { "ms": "^2.1.3" """);
        using var host = new ResolverHost(_npm);

        // Of the three package.json files written, only the yarn folder's comes back, and only as
        // a listing.
        var result = Assert.Single(await host.Resolve<NpmResolveOptionsAnalyzer>(_folder));

        // The yarn-only folder is left to yarn; Unity's package folders and the file with a syntax
        // error are not resolved at all.
        Assert.Equal("yarnapp/package.json", result.PackageManagerFile);
        Assert.Equal(DependencyResolverStatus.ShouldNotBeResolved, result.DependencyResolverStatus);
        // Confirms that npm was never asked for a tree in any of the folders.
        Assert.DoesNotContain(_npm.Commands, c => c.StartsWith("npm ls --package-lock-only"));
    }

    /// <summary>
    /// npm's signature check reaches sigstore, which may be unreachable: its retries are kept short.
    /// </summary>
    public static Dictionary<string, string> ShortFetchRetries() => new()
    {
        ["npm_config_fetch_retries"] = "1",
        ["npm_config_fetch_retry_mintimeout"] = "1000",
        ["npm_config_fetch_retry_maxtimeout"] = "2000"
    };

    /// <summary>Runs the machine's node and npm against the npm registry.</summary>
    [Fact]
    public void Program_ResolvesWithTheNpmRegistry_AndSkipsABrokenPackageJson()
    {
        // Exact versions rather than ranges, so the registry resolves the same packages that the
        // expected lines below name.
        Write(_folder, "app/package.json",
            """{ "name": "app", "version": "1.0.0", "dependencies": { "debug": "4.3.4" }, "devDependencies": { "left-pad": "1.3.0" } }""");
        Write(_folder, "broken/package.json", """{ "name": "broken", "dependencies": { "ms": """);
        var results = OfflineRun.Offline(_folder, ShortFetchRetries()).DependencyLines;

        var app = results["app/package.json"];
        Assert.Equal("FullResults", app.Status);
        // Each line reads name:version, then "direct" and "dev" when they are set, then the
        // children in brackets. Here ms 2.1.2 comes in only through debug.
        Assert.Equal(["debug:4.3.4 direct [ms:2.1.2]", "left-pad:1.3.0 direct dev []", "ms:2.1.2 []"], app.Dependencies);
        // The broken file leaves no entry in the results at all.
        Assert.False(results.ContainsKey("broken/package.json"));
    }

    /// <summary>
    /// A Lerna monorepo and an npm workspace (a package depending on its sibling by a file: path),
    /// with the machine's npm against the npm registry: every package is resolved as its own manifest.
    /// </summary>
    [Fact]
    public void Program_ResolvesTheLernaPackagesAndTheNpmWorkspaces()
    {
        Write(_folder, "lerna/lerna.json", """{ "packages": ["packages/*"], "version": "1.0.0" }""");
        Write(_folder, "lerna/package.json", """{ "name": "root", "version": "1.0.0", "private": true, "dependencies": { "ms": "2.1.3" } }""");
        Write(_folder, "lerna/packages/a/package.json", """{ "name": "a", "version": "1.0.0", "dependencies": { "debug": "4.3.4" } }""");
        Write(_folder, "lerna/packages/b/package.json", """{ "name": "b", "version": "1.0.0", "dependencies": { "is-odd": "3.0.1" } }""");
        Write(_folder, "ws/package.json", """{ "name": "ws", "version": "1.0.0", "private": true, "workspaces": ["packages/*"] }""");
        // d is a file: dependency on the sibling folder, so c's tree also holds d's own
        // dependencies, is-odd and is-number, as transitive entries.
        Write(_folder, "ws/packages/c/package.json", """{ "name": "c", "version": "1.0.0", "dependencies": { "debug": "4.3.4", "d": "file:../d-lib" } }""");
        // A folder named unlike its package: its own entry is found by the path npm gives it.
        Write(_folder, "ws/packages/d-lib/package.json", """{ "name": "d", "version": "1.0.0", "dependencies": { "is-odd": "3.0.1" } }""");
        var results = OfflineRun.Offline(_folder, ShortFetchRetries()).DependencyLines;

        // The Lerna root keeps only its own ms and none of its packages' dependencies.
        Assert.Equal(["ms:2.1.3 direct []"], results["lerna/package.json"].Dependencies);
        string[] isOdd = ["is-number:6.0.0 []", "is-odd:3.0.1 direct [is-number:6.0.0]"];
        Assert.Equal(["debug:4.3.4 direct [ms:2.1.2]", "ms:2.1.2 []"], results["lerna/packages/a/package.json"].Dependencies);
        Assert.Equal(isOdd, results["lerna/packages/b/package.json"].Dependencies);
        // In c's tree is-odd is not direct, because it comes through d, while in d-lib's own tree
        // it is direct.
        Assert.Equal(["d:1.0.0 direct [is-odd:3.0.1]", "debug:4.3.4 direct [ms:2.1.2]", "is-number:6.0.0 []", "is-odd:3.0.1 [is-number:6.0.0]",
            "ms:2.1.2 []"], results["ws/packages/c/package.json"].Dependencies);
        Assert.Equal(isOdd, results["ws/packages/d-lib/package.json"].Dependencies);
    }

    [Fact]
    public async Task WithoutNpm_ReportsNpmNotAvailable()
    {
        Write(_folder, "package.json", """{ "dependencies": { "ms": "^2.1.3" } }""");
        // Answers with exit code 127, the shell's code for a command that was not found, and with
        // no output.
        _npm.Answer("npm --version", "", 127);
        using var host = new ResolverHost(_npm);

        var result = Assert.Single(await host.Resolve<NpmResolveOptionsAnalyzer>(_folder));

        // A missing npm still yields a single result, carrying this status, rather than an
        // exception.
        Assert.Equal(DependencyResolverStatus.NpmNotAvailable, result.DependencyResolverStatus);
    }
}
