/*
 * Tests the CocoaPods resolver in three ways: the Podfile.lock parser alone on a shared lock text,
 * whole folders resolved through the host and command executor that FakeExecutorResolverTests
 * provides, and the offline program run with a pod script first on PATH over a local spec
 * repository. The executor's Commands list lets tests check which pod commands ran as well as the
 * tree that came out. When a lock is present it is parsed; without one, pod install is expected to
 * write it.
 */
using Peldera.SourceResolver.CocoaPods;
using Peldera.SourceResolver.CocoaPods.Parser;
using Peldera.SourceResolver.PackageManagersDomain;
using Security.Tests.Resolvers.Shared;
using Xunit;
using static Security.Tests.ProgramRunner;
using static Security.Tests.Resolvers.OfflineRun;

namespace Security.Tests.Resolvers.CocoaPods;

/// <summary>CocoaPods (021): Podfile with Podfile.lock (lock parser), `pod install` without a lock.</summary>
public sealed class CocoaPodsResolverTests : FakeExecutorResolverTests
{
    /// <summary>
    /// AFNetworking has a subspec child, Firebase/Core is quoted and names a child that is not
    /// among the pods, and Alamofire is listed under PODS but not under DEPENDENCIES.
    /// </summary>
    private const string Lock = """
        PODS:
          - AFNetworking (4.0.1):
            - AFNetworking/NSURLSession (= 4.0.1)
          - AFNetworking/NSURLSession (4.0.1)
          - "Firebase/Core (10.1.0)":
            - Missing (~> 1.0)
          - Alamofire (5.8.1)

        DEPENDENCIES:
          - AFNetworking
          - "Firebase/Core"

        SPEC REPOS:
          trunk:
            - Alamofire

        COCOAPODS: 1.15.2
        """;

    [Fact]
    public void Parser_NamesPodsAndSubspecsAndMarksTheDirectOnes()
    {
        // Keys are pod:subspec, and a pod without a subspec repeats its name, as in
        // Alamofire:Alamofire.
        var deps = _host.Get<IPodfileLockParser>().ParsePodfileLock(Lock);

        Assert.Equal(["AFNetworking:AFNetworking", "AFNetworking:NSURLSession", "Alamofire:Alamofire", "Firebase:Core"], deps.Keys.Order());
        Assert.Equal("4.0.1", deps["AFNetworking:AFNetworking"].Id.Version);
        Assert.True(deps["AFNetworking:AFNetworking"].IsDirect);
        Assert.True(deps["Firebase:Core"].IsDirect);
        // Only pods named under DEPENDENCIES are direct.
        Assert.False(deps["Alamofire:Alamofire"].IsDirect);
        Assert.Equal(("AFNetworking:NSURLSession", "4.0.1"),
            (deps["AFNetworking:AFNetworking"].Children.Single().Name, deps["AFNetworking:AFNetworking"].Children.Single().Version));
        // A child that is not itself a pod is left out.
        Assert.Empty(deps["Firebase:Core"].Children);
        // An entry without a parenthesised version makes the parser throw rather than skip it.
        Assert.Throws<IndexOutOfRangeException>(() => _host.Get<IPodfileLockParser>().ParsePodfileLock("PODS:\n  - Broken\n"));
    }

    [Fact]
    public async Task PodfileWithLock_IsParsedAndTheLockAloneIsSkipped()
    {
        Write(_folder, "ios/Podfile", "target 'App' do\n  pod 'AFNetworking'\nend\n");
        Write(_folder, "ios/Podfile.lock", Lock);
        // The bad lock has a versionless entry, so its Podfile must fail with a message from the
        // resolver.
        Write(_folder, "bad/Podfile", "pod 'Broken'\n");
        Write(_folder, "bad/Podfile.lock", "PODS:\n  - Good (1.0.0)\n  - Broken\n");

        var results = (await _host.Resolve<CocoaPodsResolveOptionsAnalyzer>(_folder)).ToDictionary(r => r.PackageManagerFile);

        var ios = results["ios/Podfile"];
        Assert.Equal((DependencyResolverStatus.FullResults, ResolvingModuleType.CocoaPods), (ios.DependencyResolverStatus, ios.ResolvingModuleType));
        // A pod neither direct nor any pod's child (Alamofire) is not part of the tree.
        Assert.Equal(["AFNetworking:AFNetworking", "AFNetworking:NSURLSession", "Firebase:Core"], ResolverHost.ByName(ios).Keys.Order());
        // A Podfile.lock found on its own is reported but never resolved.
        Assert.Equal(DependencyResolverStatus.ShouldNotBeResolved, results["ios/Podfile.lock"].DependencyResolverStatus);
        Assert.Equal(DependencyResolverStatus.FailedToResolve, results["bad/Podfile"].DependencyResolverStatus);
        Assert.StartsWith("CocoaPodsDependencyResolver failed", results["bad/Podfile"].Message);
        // The tool is asked for even with a lock, but nothing is installed.
        Assert.Contains("pod --version --allow-root", _executor.Commands);
        Assert.DoesNotContain(_executor.Commands, c => c.StartsWith("pod install"));
    }

    [Fact]
    public async Task PodfileWithoutLock_RunsPodInstallWithTheUsersParameters()
    {
        // Extra arguments for CocoaPods are appended after --allow-root on the install command.
        _host.Arguments.AdditionalScanArguments[Peldera.SourceResolver.Infrastructure.DependencyType.COCOAPODS] = "--repo-update";
        Write(_folder, "Podfile", "pod 'Alamofire'\n");
        // The hook plays pod install's part by writing the Podfile.lock that the resolver then
        // parses.
        _executor.OnCommand = request =>
        {
            if (request.Command.StartsWith("pod install"))
            {
                File.WriteAllText(Path.Combine(_folder, "Podfile.lock"), "PODS:\n  - Alamofire (5.8.1)\n\nDEPENDENCIES:\n  - Alamofire\n");
            }
        };

        var result = Assert.Single(await _host.Resolve<CocoaPodsResolveOptionsAnalyzer>(_folder));

        Assert.Equal(DependencyResolverStatus.FullResults, result.DependencyResolverStatus);
        Assert.True(ResolverHost.ByName(result)["Alamofire:Alamofire"].IsDirect);
        Assert.Contains("pod install --allow-root --repo-update", _executor.Commands);
    }

    /// <summary>`offline -s DIR` with the pod stand-in (stubs/pod) on PATH and a local spec repository.</summary>
    [Fact]
    public void Program_ResolvesPodfilesWithAndWithoutLock()
    {
        var root = ProgramRunner.NewFolder();
        var specs = Path.Combine(root, "specs");
        // Each spec is written as NAME/VERSION/NAME.podspec.json inside the spec folder that the
        // Podfile's source line names.
        foreach (var (name, version, dependencies) in new[]
                 {
                     ("LibA", "1.0.0", "{\"LibC\":[\"~> 2.0\"]}"), ("LibA", "1.2.0", "{\"LibC\":[\"~> 2.0\"]}"), ("LibB", "3.1.0", "{}"),
                     ("LibC", "2.0.0", "{}"), ("LibC", "2.3.1", "{}"), ("LibC", "3.0.0", "{}")
                 })
        {
            Write(specs, $"{name}/{version}/{name}.podspec.json",
                $"{{\"name\":\"{name}\",\"version\":\"{version}\",\"dependencies\":{dependencies}}}");
        }

        var project = Path.Combine(root, "project");
        // LibA ~> 1.0 must resolve to 1.2.0, the highest 1.x, and LibA's LibC ~> 2.0 must resolve
        // to 2.3.1, not 3.0.0.
        Write(project, "app/Podfile",
            $"source '{specs}'\nplatform :ios, '13.0'\ntarget 'App' do\n  pod 'LibA', '~> 1.0'\n  pod 'LibB'\nend\n");
        Write(project, "locked/Podfile", "target 'App' do\n  pod 'LibB'\nend\n");
        // The harmless mistake: a Podfile.lock entry without a version.
        Write(project, "locked/Podfile.lock", "PODS:\n  - LibB (3.1.0)\n  - Broken\n\nDEPENDENCIES:\n  - LibB\n");

        // The pod script's folder comes first on PATH, so it runs instead of any installed pod.
        var run = Offline(project, new Dictionary<string, string>
        {
            ["PATH"] = PathWithStubFirst("pod")
        });

        var app = run.Manifest("app/Podfile");
        Assert.True(Status(app) == "FullResults", run.Output);
        Assert.Equal("CocoaPods", (string)app["ResolvingModuleType"]!);
        var deps = Dependencies(app);
        Assert.Equal(["LibA:LibA@1.2.0", "LibB:LibB@3.1.0", "LibC:LibC@2.3.1"], deps.Keys.Order());
        Assert.True((bool)deps["LibA:LibA@1.2.0"]["IsDirect"]!);
        Assert.False((bool)deps["LibA:LibA@1.2.0"]["IsDevelopment"]!);
        Assert.Equal(["LibC:LibC@2.3.1"], Children(deps["LibA:LibA@1.2.0"]));
        Assert.False((bool)deps["LibC:LibC@2.3.1"]["IsDirect"]!);
        // The install step leaves a Podfile.lock beside the Podfile.
        Assert.True(File.Exists(Path.Combine(project, "app", "Podfile.lock")));

        var locked = run.Manifest("locked/Podfile");
        // The versionless Broken entry fails the locked Podfile, just as in the in-process test.
        Assert.Equal("FailedToResolve", Status(locked));
        Assert.StartsWith("CocoaPodsDependencyResolver failed", (string)locked["Message"]!);
        Assert.Equal("ShouldNotBeResolved", Status(run.Manifest("locked/Podfile.lock")));
    }
}
