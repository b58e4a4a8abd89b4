/*
 * Drives the Bower resolver in process through ResolverHost with a FakeCommandExecutor that
 * answers commands from the texts registered with Answer, so no real bower runs. Each test writes
 * a bower.json into its own folder and may add answers or hook OnCommand. It then resolves once
 * and checks the status and the tree built from the info answers, including the failures for a
 * missing package and a missing tool.
 */
using Peldera.SourceResolver.Bower;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.PackageManagersDomain;
using Security.Tests.Resolvers.Shared;
using Xunit;
using static Security.Tests.ProgramRunner;

namespace Security.Tests.Resolvers.Bower;

/// <summary>
/// Bower (014) with bower itself stood in for: one `bower info &lt;name&gt;#'&lt;range&gt;' --json` per
/// dependency and per dependency of a dependency, and the .bowerrc written for proxies and restored.
/// </summary>
public sealed class BowerResolverTests : IDisposable
{
    private readonly string _folder = ProgramRunner.NewFolder();
    /// <summary>
    /// bootstrap's jquery range is asked for separately from the direct one, so two jquery versions
    /// come back: 3.6.4 for ~3.6.0 and 3.7.1 for 1.9.1 - 3.
    /// </summary>
    private readonly FakeCommandExecutor _bower = new FakeCommandExecutor()
        .Answer("bower --version", "1.8.14")
        .Answer("bower info jquery#'~3.6.0'", """{ "name": "jquery", "version": "3.6.4" }""")
        .Answer("bower info bootstrap#'3.4.1'", """{ "name": "bootstrap", "version": "3.4.1", "dependencies": { "jquery": "1.9.1 - 3" } }""")
        .Answer("bower info jquery#'1.9.1 - 3'", """{ "name": "jquery", "version": "3.7.1" }""")
        .Answer("bower info qunit#'^2.19.0'", """{ "name": "qunit", "version": "2.19.4" }""");

    public void Dispose()
    {
    }

    [Fact]
    public async Task InfoOfEachDependency_GivesTheTree()
    {
        Write(_folder, "bower.json", """
            { "name": "app", "dependencies": { "jquery": "~3.6.0", "bootstrap": "3.4.1" }, "devDependencies": { "qunit": "^2.19.0" } }
            """);
        using var host = new ResolverHost(_bower);

        var result = Assert.Single(await host.Resolve<BowerResolveOptionsAnalyzer>(_folder));

        Assert.Equal("bower.json", result.PackageManagerFile);
        Assert.Equal(ResolvingModuleType.Bower, result.ResolvingModuleType);
        Assert.Equal(DependencyResolverStatus.FullResults, result.DependencyResolverStatus);
        var deps = ResolverHost.ById(result);
        // Ids are name:version, so the two jquery versions stay separate entries.
        Assert.Equal(["bootstrap:3.4.1", "jquery:3.6.4", "jquery:3.7.1", "qunit:2.19.4"], deps.Keys.Order());
        Assert.True(deps["jquery:3.6.4"].IsDirect);
        Assert.True(deps["bootstrap:3.4.1"].IsDirect);
        // bootstrap's child is the version its own range resolved to, not the direct jquery.
        Assert.Equal("jquery:3.7.1", deps["bootstrap:3.4.1"].Children.Single().ToString());
        Assert.False(deps["jquery:3.7.1"].IsDirect);
        Assert.True(deps["qunit:2.19.4"].IsDevelopment);
        Assert.False(deps["bootstrap:3.4.1"].IsDevelopment);
    }

    [Fact]
    public async Task ADependencyThatDoesNotExist_FailsTheManifestWithItsMessage()
    {
        Write(_folder, "bower.json", """{ "dependencies": { "jquery": "~3.6.0", "no-such-package-x": "1.0.0" } }""");
        // A failing exit code for the missing package's info call makes the whole manifest fail.
        _bower.Answer("bower info no-such-package-x", "", 1);
        using var host = new ResolverHost(_bower);

        var result = Assert.Single(await host.Resolve<BowerResolveOptionsAnalyzer>(_folder));

        Assert.Equal(DependencyResolverStatus.FailedToResolve, result.DependencyResolverStatus);
        Assert.StartsWith("Bower package manager failed", result.Message);
        // No dependency is kept, not even jquery, which did resolve.
        Assert.Empty(ResolverHost.ByName(result));
    }

    [Fact]
    public async Task Proxies_AreWrittenIntoTheBowerrcWhileBowerRuns_ThenTheFileIsRestored()
    {
        Write(_folder, "bower.json", """{ "dependencies": { "jquery": "~3.6.0" } }""");
        var bowerrc = Write(_folder, ".bowerrc", """{ "registry": "http://127.0.0.1:1/" }""");
        var seen = new List<string>();
        // The hook runs as each command is executed, so it captures the .bowerrc as it stands
        // during each info call.
        _bower.OnCommand = request =>
        {
            if (request.Command.StartsWith("bower info"))
            {
                seen.Add(File.ReadAllText(bowerrc));
            }
        };
        using var host = new ResolverHost(_bower);
        // Setting an HTTP proxy makes the resolver write proxy settings into the .bowerrc while
        // bower runs.
        host.Arguments.Proxies = new Dictionary<ProxyType, Proxy> { [ProxyType.HTTP] = new() { Host = "proxy.local", Port = "3128" } };

        var result = Assert.Single(await host.Resolve<BowerResolveOptionsAnalyzer>(_folder));

        Assert.Equal(DependencyResolverStatus.FullResults, result.DependencyResolverStatus);
        // One dependency gives one info call, and the file read during that call holds the proxy
        // host and port.
        Assert.Contains("proxy.local:3128", Assert.Single(seen));
        // The registry entry already in the file is kept beside the proxy settings.
        Assert.Contains("127.0.0.1:1", seen[0]);
        // Afterwards the file is back to its exact original text.
        Assert.Equal("""{ "registry": "http://127.0.0.1:1/" }""", File.ReadAllText(bowerrc));
    }

    [Fact]
    public async Task WithoutBower_ReportsBowerNotAvailable()
    {
        Write(_folder, "bower.json", """{ "dependencies": { "jquery": "~3.6.0" } }""");
        // Exit code 127 is what a shell returns when it cannot find the command.
        _bower.Answer("bower --version", "", 127);
        using var host = new ResolverHost(_bower);

        var result = Assert.Single(await host.Resolve<BowerResolveOptionsAnalyzer>(_folder));

        Assert.Equal(DependencyResolverStatus.BowerNotAvailable, result.DependencyResolverStatus);
        // A failed version check stops the resolver before any info call.
        Assert.DoesNotContain(_bower.Commands, c => c.StartsWith("bower info"));
    }
}
