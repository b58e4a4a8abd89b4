/*
 * Starts the Bower registry process once per test class over a folder of local git repositories,
 * then runs the offline program against a project whose .bowerrc points at that registry.
 * BowerRegistryFixture builds every repository and tag before the server starts. xUnit hands the
 * same fixture to each test of BowerProgramTests and disposes it, which stops the server, once
 * they are done.
 */
using Xunit;
using static Security.Tests.ProgramRunner;
using static Security.Tests.Resolvers.OfflineRun;

namespace Security.Tests.Resolvers.Bower;

/// <summary>
/// The Bower registry stand-in (stubs/BowerRegistry, BowerRegistry.dll beside the tests) serving
/// local git repositories: lib-a (v1.0.0, v1.2.0) and lib-b (v2.0.0, which needs lib-a ~1.2.0).
/// </summary>
public sealed class BowerRegistryFixture : IDisposable
{
    private readonly StandInProcess _server;

    public BowerRegistryFixture()
    {
        Repos = ProgramRunner.NewFolder();
        // Both lib-a versions live in one repository: the second call rewrites bower.json, commits
        // again and adds a second tag.
        Tag("lib-a", "1.0.0", "");
        Tag("lib-a", "1.2.0", "");
        // The raw text is spliced into the dependencies object, so lib-b asks for lib-a within
        // ~1.2.0.
        Tag("lib-b", "2.0.0", "\"lib-a\": \"~1.2.0\"");
        _server = new StandInProcess("BowerRegistry.dll", "--Repos", Repos);
    }

    public string Url => _server.Url;

    public string Repos { get; }

    private void Tag(string name, string version, string dependencies)
    {
        var repo = Path.Combine(Repos, name);
        Write(repo, "bower.json", $$"""{ "name": "{{name}}", "version": "{{version}}", "dependencies": { {{dependencies}} } }""");
        // git init runs only for the first version of a repository; later calls add commits on
        // top.
        if (!Directory.Exists(Path.Combine(repo, ".git")))
        {
            Git(repo, "init", "-q");
        }

        Git(repo, "add", "-A");
        // The identity is given for this one command, so the commit works without any git
        // configuration on the machine.
        Git(repo, "-c", "user.name=test", "-c", "user.email=test@example.com", "commit", "-q", "-m", version);
        Git(repo, "tag", "v" + version);
    }

    public void Dispose() => _server.Dispose();
}

/// <summary>Needs bower on the PATH (npm install -g bower) and git.</summary>
public sealed class BowerProgramTests(BowerRegistryFixture registry) : IClassFixture<BowerRegistryFixture>
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test writes into its own folder.
    /// </summary>
    private readonly string _folder = ProgramRunner.NewFolder();

    [Fact]
    public void Program_ResolvesThroughTheRegistry_AndRestoresTheBowerrc()
    {
        var bowerrc = $$"""{ "registry": "{{registry.Url}}" }""";
        Write(_folder, ".bowerrc", bowerrc);
        Write(_folder, "bower.json",
            """{ "name": "app", "dependencies": { "lib-b": "2.0.0" }, "devDependencies": { "lib-a": "1.0.0" } }""");

        // The parameters are passed on to every bower command; --allow-root lets bower run as root.
        var results = Offline(_folder, null, "--bower-parameters=--allow-root").DependencyLines;

        var bower = results["bower.json"];
        Assert.Equal("FullResults", bower.Status);
        // Each line is name:version, then the direct and dev flags, then the children; lib-a
        // appears twice, 1.0.0 as the direct dev dependency and 1.2.0 as lib-b's child.
        Assert.Equal(["lib-a:1.0.0 direct dev []", "lib-a:1.2.0 []", "lib-b:2.0.0 direct [lib-a:1.2.0]"], bower.Dependencies);
        // After bower has run, the file must be back to its exact text.
        Assert.Equal(bowerrc, File.ReadAllText(Path.Combine(_folder, ".bowerrc")));
    }

    [Fact]
    public void Program_ReportsADependencyThatDoesNotExist()
    {
        Write(_folder, ".bowerrc", $$"""{ "registry": "{{registry.Url}}" }""");
        Write(_folder, "bower.json", """{ "name": "app", "dependencies": { "lib-a": "1.0.0", "no-such-lib": "1.0.0" } }""");

        var results = Offline(_folder, null, "--bower-parameters=--allow-root").DependencyLines;

        Assert.Equal("FailedToResolve", results["bower.json"].Status);
        // One missing package fails the whole manifest, so even lib-a, which exists, is not
        // listed.
        Assert.Empty(results["bower.json"].Dependencies);
    }
}
