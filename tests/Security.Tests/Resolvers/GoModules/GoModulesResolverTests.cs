/*
 * Tests the Go modules resolver partly against the scripted command executor of
 * FakeExecutorResolverTests and partly through the real program. The executor tests answer "go mod
 * graph" with canned edges and check that each module keeps only its highest version, that a
 * failing graph or a missing go gives FailedToResolve or PrerequisiteFailed, and that with partial
 * results on, a failing graph leads to one "go get" per requirement with go.mod restored
 * afterwards. The parser test drives GraphParserService directly. The program test seeds a
 * file-based module proxy and runs offline with GOPROXY pointed at it.
 */
using System.IO.Compression;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.GoModules;
using Peldera.SourceResolver.GoModules.GraphParser;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Security.Tests.Resolvers.Shared;
using Xunit;
using static Security.Tests.ProgramRunner;
using static Security.Tests.Resolvers.OfflineRun;

namespace Security.Tests.Resolvers.GoModules;

/// <summary>Go modules (032): `go mod graph` reduced to the highest version per module, then parsed.</summary>
public sealed class GoModulesResolverTests : FakeExecutorResolverTests
{
    [Fact]
    public async Task Graph_KeepsTheHighestVersionOfEachModule()
    {
        // go.sum beside go.mod is what the end of this test ties to no "go mod download".
        Write(_folder, "svc/go.mod", "module example.com/app\n");
        Write(_folder, "svc/go.sum", "");
        // Each line is "parent child@version", and the root has no version; libc comes at v1.0.0
        // and v1.2.0, libd at v0.1.0 and v0.2.0+incompatible, and the expected result keeps libc
        // v1.2.0 and libd v0.2.0 with the suffix dropped.
        _executor.Answer("go mod graph", string.Join(Environment.NewLine,
            "example.com/app example.com/liba@v1.0.0",
            "example.com/app example.com/libc@v1.0.0",
            "example.com/liba@v1.0.0 example.com/libc@v1.2.0",
            "example.com/libc@v1.0.0 example.com/libd@v0.1.0",
            "example.com/libc@v1.2.0 example.com/libd@v0.2.0+incompatible"));

        // Keyed by manifest path so both the go.mod and the go.sum results can be looked up.
        var results = (await _host.Resolve<GoModulesResolveOptionsAnalyzer>(_folder)).ToDictionary(r => r.PackageManagerFile);

        var result = results["svc/go.mod"];
        Assert.Equal(DependencyResolverStatus.FullResults, result.DependencyResolverStatus);
        Assert.Equal(ResolvingModuleType.GoModules, result.ResolvingModuleType);
        var deps = ResolverHost.ByName(result);
        Assert.Equal(["example.com/liba", "example.com/libc", "example.com/libd"], deps.Keys.Order());
        Assert.Equal("v1.2.0", deps["example.com/libc"].Id.Version);
        Assert.Equal("v0.2.0", deps["example.com/libd"].Id.Version);
        Assert.True(deps["example.com/liba"].IsDirect);
        Assert.True(deps["example.com/libc"].IsDirect);
        Assert.False(deps["example.com/libd"].IsDirect);
        Assert.Equal(("example.com/libc", "v1.2.0"), (deps["example.com/liba"].Children.Single().Name, deps["example.com/liba"].Children.Single().Version));
        // The edges put libd under both libc versions, yet the kept libc has a single libd child.
        Assert.Equal("example.com/libd", deps["example.com/libc"].Children.Single().Name);
        // With go.sum beside go.mod nothing is downloaded; go.sum alone is not resolved.
        Assert.DoesNotContain("go mod download", _executor.Commands);
        Assert.Equal(DependencyResolverStatus.ShouldNotBeResolved, results["svc/go.sum"].DependencyResolverStatus);
    }

    [Fact]
    public async Task FailingGraphOrMissingGo_GiveTheirStatuses()
    {
        // A require line without a version, so "go mod graph" can fail on it.
        Write(_folder, "go.mod", "module example.com/app\n\nrequire example.com/liba\n");
        _executor.Answer("go mod graph", "go: errors parsing go.mod", exitCode: 1);

        var failed = Assert.Single(await _host.Resolve<GoModulesResolveOptionsAnalyzer>(_folder));

        Assert.Equal(DependencyResolverStatus.FailedToResolve, failed.DependencyResolverStatus);
        // Unlike the go.sum case above, "go mod download" was run here.
        Assert.Contains("go mod download", _executor.Commands);

        // Exit code 127 is the shell's code for a command not found; the same folder is resolved
        // again and now fails the prerequisite check.
        _executor.Answer("go version", "", exitCode: 127);
        var missing = Assert.Single(await _host.Resolve<GoModulesResolveOptionsAnalyzer>(_folder));
        Assert.Equal(DependencyResolverStatus.PrerequisiteFailed, missing.DependencyResolverStatus);
    }

    [Fact]
    public async Task Fallback_AddsTheRequirementsOneByOneAndRestoresGoMod()
    {
        // Partial results have to be allowed for the one-by-one fallback to be used.
        _host.Arguments.ShouldResolvePartialResults = true;
        // Requirements in both forms, a block and a single line marked indirect; the entry with
        // version "v1;rm" gets no "go get" command, as the asserted command list shows.
        const string goMod = "module example.com/app\n\nrequire (\n\texample.com/liba v1.0.0\n\texample.com/bad v1;rm\n)\nrequire example.com/libb v2.0.0 // indirect\n";
        var path = Write(_folder, "go.mod", goMod);
        // The graph fails at first so that the fallback starts.
        _executor.Answer("go mod graph", "bad", exitCode: 1);
        var seenGoMod = new List<string>();
        // Runs on each command: on every "go get" it records go.mod as it is at that moment and
        // rescripts the graph to succeed with liba and libb.
        _executor.OnCommand = request =>
        {
            if (request.Command.StartsWith("go get"))
            {
                seenGoMod.Add(File.ReadAllText(path));
                _executor.Answer("go mod graph", "example.com/app example.com/liba@v1.0.0\nexample.com/app example.com/libb@v2.0.0");
            }
        };

        var result = Assert.Single(await _host.Resolve<GoModulesResolveOptionsAnalyzer>(_folder));

        Assert.Equal(DependencyResolverStatus.PartialResults, result.DependencyResolverStatus);
        Assert.Equal(["example.com/liba", "example.com/libb"], ResolverHost.ByName(result).Keys.Order());
        Assert.Equal(["go get example.com/liba@v1.0.0", "go get example.com/libb@v2.0.0"], _executor.Commands.Where(c => c.StartsWith("go get")));
        // While the "go get" commands ran, go.mod held no require line at all.
        Assert.All(seenGoMod, content => Assert.DoesNotContain("require", content));
        // Afterwards go.mod matches the original text exactly.
        Assert.Equal(goMod, File.ReadAllText(path));
    }

    [Fact]
    public void Parser_SkipsIncompleteLines()
    {
        // The test resets the service and sets the manifest before parsing, and ends the session
        // with EndDependencyResolutionOldTree after it.
        var service = _host.Get<IDependencyResolutionService>();
        service.ResetDependencyResolution();
        service.SetPackageManagerFile("go.mod");

        new GraphParserService(_host.Get<IExtendedLogger>()).ParseGraph(service,
            "example.com/app example.com/liba@v1.0.0\nexample.com/broken\nexample.com/liba@v1.0.0 example.com/libb@v2.0.0+incompatible\n");

        var deps = ResolverHost.ByName(service.EndDependencyResolutionOldTree());
        Assert.Equal(["example.com/liba", "example.com/libb"], deps.Keys.Order());
        Assert.Equal("v2.0.0", deps["example.com/libb"].Id.Version);
        Assert.False(deps["example.com/libb"].IsDirect);
    }

    /// <summary>
    /// Writes a module proxy in the GOPROXY file layout (&lt;module&gt;/@v/list, .info, .mod, .zip).
    /// </summary>
    private static void SeedModuleProxy(string proxy, string module, string version, string requires)
    {
        // The proxy's file layout is <proxy>/<module path>/@v/.
        var folder = Path.Combine(proxy, module, "@v");
        Directory.CreateDirectory(folder);
        var goMod = $"module {module}\n\ngo 1.19\n{requires}";
        // Appending lets a module seeded twice, like libc at v1.0.0 and v1.1.0, list both
        // versions.
        File.AppendAllText(Path.Combine(folder, "list"), version + "\n");
        File.WriteAllText(Path.Combine(folder, version + ".info"), $"{{\"Version\":\"{version}\",\"Time\":\"2024-01-01T00:00:00Z\"}}");
        File.WriteAllText(Path.Combine(folder, version + ".mod"), goMod);
        // Entries are prefixed with "module@version/", and lib.go's package is the last path
        // segment, e.g. "liba".
        using var zip = ZipFile.Open(Path.Combine(folder, version + ".zip"), ZipArchiveMode.Create);
        using (var writer = new StreamWriter(zip.CreateEntry($"{module}@{version}/go.mod").Open()))
        {
            writer.Write(goMod);
        }

        using (var writer = new StreamWriter(zip.CreateEntry($"{module}@{version}/lib.go").Open()))
        {
            writer.Write($"package {module.Split('/')[^1]}\n");
        }
    }

    /// <summary>`offline -s DIR` with Debian's go and a local file module proxy.</summary>
    [Fact]
    public void Program_ResolvesGoModThroughALocalModuleProxy()
    {
        var root = ProgramRunner.NewFolder();
        var proxy = Path.Combine(root, "proxy");
        SeedModuleProxy(proxy, "example.com/liba", "v1.0.0", "\nrequire example.com/libc v1.1.0\n");
        SeedModuleProxy(proxy, "example.com/libb", "v1.2.0", "");
        SeedModuleProxy(proxy, "example.com/libc", "v1.0.0", "");
        SeedModuleProxy(proxy, "example.com/libc", "v1.1.0", "");
        var project = Path.Combine(root, "project");
        Write(project, "svc/go.mod",
            "module example.com/app\n\ngo 1.19\n\nrequire (\n\texample.com/liba v1.0.0\n\texample.com/libb v1.2.0\n)\n");
        // The harmless mistake: a require line without a version.
        Write(project, "bad/go.mod", "module example.com/bad\n\ngo 1.19\n\nrequire example.com/liba\n");

        // GOSUMDB off skips the checksum database for these local modules; -mod=mod lets go update
        // go.mod and go.sum, -modcacherw leaves the cache writable, and GOMODCACHE keeps the cache
        // in the test folder.
        var run = Offline(project, new Dictionary<string, string>
        {
            ["GOPROXY"] = "file://" + proxy,
            ["GOSUMDB"] = "off",
            ["GOFLAGS"] = "-mod=mod -modcacherw",
            ["GOMODCACHE"] = Path.Combine(root, "modcache")
        });

        var svc = run.Manifest("svc/go.mod");
        Assert.True(Status(svc) == "FullResults", run.Output);
        Assert.Equal("GoModules", (string)svc["ResolvingModuleType"]!);
        var deps = Dependencies(svc);
        // Keys are "name@version"; libc enters only through liba and is not direct.
        Assert.Equal(["example.com/liba@v1.0.0", "example.com/libb@v1.2.0", "example.com/libc@v1.1.0"], deps.Keys.Order());
        Assert.True((bool)deps["example.com/liba@v1.0.0"]["IsDirect"]!);
        Assert.False((bool)deps["example.com/liba@v1.0.0"]["IsDevelopment"]!);
        Assert.Equal(["example.com/libc@v1.1.0"], Children(deps["example.com/liba@v1.0.0"]));
        Assert.False((bool)deps["example.com/libc@v1.1.0"]["IsDirect"]!);
        // go.sum did not exist before the run and is written by it.
        Assert.True(File.Exists(Path.Combine(project, "svc", "go.sum")));

        var bad = run.Manifest("bad/go.mod");
        Assert.Equal("FailedToResolve", Status(bad));
        // The failed manifest carries no dependencies.
        Assert.Empty(Dependencies(bad));
    }
}
