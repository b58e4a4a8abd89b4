/*
 * Exercises the source-resolution engine in two ways: the offline command-line run, whose results
 * are read back by manifest path, and an Autofac container built from the logging module and
 * ScaResolverRegistrar, whose ISourceResolver is called directly. Each test writes its files into
 * a fresh temporary folder and runs the engine once. It then checks only what its case is about:
 * failed manifests keeping their module type, dev dependencies pruned from the new tree, a
 * Dockerfile resolved through the container resolver, and command records uploaded to an
 * S3-compatible bucket served by a local process.
 */
using Autofac;
using Newtonsoft.Json.Linq;
using Peldera.Logging.Autofac.Extensions;
using Peldera.SourceResolver;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.ScaResolver;
using Security.Tests.Resolvers;
using Xunit;
using static Security.Tests.ProgramRunner;

namespace Security.Tests.Program;

/// <summary>
/// The source-resolution engine (002's SourceResolver and ScaResolverRegistrar): failed manifests,
/// dev/test removal in the new tree, the container resolver, cloud storage of command records.
/// </summary>
public sealed class SourceResolverEngineTests
{
    [Fact]
    public void AResolverThatThrows_KeepsItsModuleTypeAndStatus()
    {
        // A malformed pom.xml (InvalidFile, Maven): MavenProgramTests.
        var folder = NewFolder();
        // The Podfile is well formed, so its expected failure comes from the prerequisite check in
        // the environment given to the run, not from its content.
        Write(folder, "ios/Podfile", "target 'App' do\n  pod 'LibB'\nend\n");
        // The JSON stops after an opening value, so it cannot be parsed; the Unity resolver fails
        // on it, and the result must still name Unity as its module type.
        Write(folder, "unity/Packages/manifest.json", """{ "dependencies": { "com.unity.ugui": """);
        Write(folder, "unity/ProjectSettings/ProjectVersion.txt", "m_EditorVersion: 2021.3.1f1\n");

        // Results is keyed by the manifest's path relative to the scanned folder, as the keys
        // below show.
        var results = OfflineRun.Offline(folder, OfflineRun.DebianToolsEnvironment()).Results;

        Assert.Equal(("PrerequisiteFailed", "CocoaPods"), (results["ios/Podfile"].Status, results["ios/Podfile"].ModuleType));
        var unity = results["unity/Packages/manifest.json"];
        Assert.Equal(("FailedToResolve", "Unity"), (unity.Status, unity.ModuleType));
    }

    [Fact]
    public void IgnoringDevDependencies_PrunesTheirNodesFromTheNewTreePaths()
    {
        var folder = NewFolder();
        Write(folder, "app/package.json",
            """{ "name": "app", "version": "1.0.0", "dependencies": { "debug": "4.3.4" }, "devDependencies": { "is-odd": "3.0.1" } }""");
        // The configuration sits in a folder of its own, outside the scanned one, and reaches the
        // run only through -c; it switches the output to the tree layout with NodeId and
        // DependenciesPath.
        var configuration = Write(NewFolder(), "Configuration.yml", "ShouldUseNewTreeStructure: true\n");

        // With -i the dev dependency is-odd must vanish, while debug and the ms package it pulls
        // in stay.
        var app = OfflineRun.Offline(folder, Resolvers.Npm.NpmResolverTests.ShortFetchRetries(), "-c", configuration, "-i")
            .Manifest("app/package.json");

        // Maps each dependency name to its NodeId, the key that DependenciesPath uses.
        var nodes = ((JArray)app["Dependencies"]!).ToDictionary(d => (string)d["Id"]!["Name"]!, d => (string)d["Id"]!["NodeId"]!);
        Assert.Equal(["debug", "ms"], nodes.Keys.Order());
        var paths = (JObject)app["DependenciesPath"]!;
        // Only debug's node is left at the root, so is-odd must be pruned from the paths as well
        // as from the dependency list.
        Assert.Equal([nodes["debug"]], paths.Properties().Select(p => p.Name));
        // Under debug's node the only child is ms.
        Assert.Equal([nodes["ms"]], ((JObject)paths[nodes["debug"]]!).Properties().Select(p => p.Name));
    }

    /// <summary>
    /// The CLI turns container scanning off for the engine; with it on, the engine hands the Docker
    /// options to 016's container resolver, which runs the ImageResolverCli stand-in (and syft's).
    /// </summary>
    [Fact]
    public async Task ContainerScanOn_ResolvesTheDockerfilesThroughTheContainerResolver()
    {
        var folder = NewFolder();
        Write(folder, "app/Dockerfile", "FROM alpine:3.19\nRUN make\n");
        var tools = NewFolder();
        // Writes a shell wrapper named ImageResolverCli that execs the binary built beside the
        // tests and forwards every argument, so a PATH lookup finds it.
        Write(tools, "ImageResolverCli", $"#!/bin/sh\nexec \"{Path.Combine(AppContext.BaseDirectory, "ImageResolverCli")}\" \"$@\"\n");
        // Gives the owner read, write and execute and gives group and others read and execute;
        // without the execute bit the wrapper could not be run.
        File.SetUnixFileMode(Path.Combine(tools, "ImageResolverCli"), (UnixFileMode)0b111_101_101);
        var images = NewFolder();
        // A syft-shaped document keyed by image reference, handed over through
        // SYFT_STUB_IMAGES_DIR: alpine:3.19 has one apk package, musl, in one layer.
        Write(images, "images.json", """
            { "alpine:3.19": { "source": { "id": "s", "type": "image", "metadata": { "imageID": "sha256:alpine" } },
              "distro": { "id": "alpine", "versionID": "3.19.1" },
              "artifacts": [ { "id": "a1", "name": "musl", "version": "1.2.4-r2", "type": "apk", "licenses": [ { "value": "MIT" } ],
                "locations": [ { "path": "/lib/musl", "layerID": "sha256:layer" } ] } ] } }
            """);
        // Registers the extended logger module and then ScaResolverRegistrar, which supplies the
        // ISourceResolver resolved below; await using disposes the container at the end.
        var builder = new ContainerBuilder();
        builder.RegisterExtendedLoggerModule();
        builder.RegisterModule<ScaResolverRegistrar>();
        await using var container = builder.Build();
        // PATH puts the tools folder and then the syft scripts ahead of the inherited PATH, so
        // both are found before any installed copies.
        var arguments = new ScanArguments
        {
            EnableContainerScan = true, ShouldResolvePartialResults = false, ScanTimeoutInSeconds = 600, ScanId = Guid.NewGuid(),
            EnvironmentVariables = new Dictionary<string, string>
            {
                ["PATH"] = $"{tools}:{StubFolder("syft")}:{Environment.GetEnvironmentVariable("PATH")}", ["SYFT_STUB_IMAGES_DIR"] = images
            }
        };

        var result = (await container.Resolve<ISourceResolver>().ScanProjectAsync(folder, Guid.NewGuid().ToString("N"), arguments))
            .SourceResolverResult.ContainerResolutionResults;

        // One Dockerfile gives one image path, stored relative to the scanned folder.
        var image = Assert.Single(result.ImagePaths);
        Assert.Equal(Path.Combine("app", "Dockerfile"), image.Path);
        // The LayerId of the image's single stage indexes Layers, where musl must be the only
        // package.
        Assert.Equal("musl", Assert.Single(result.Layers[image.Stages.Single().LayerId].Packages).Name);
    }

    [Fact]
    public async Task UseCloudStorage_StoresEachCommandOfAResolverInTheBucket()
    {
        using var server = new StandInProcess("S3Server.dll");
        using var http = new HttpClient();
        (await http.PutAsync($"{server.Url}/records", null)).EnsureSuccessStatusCode();
        var folder = NewFolder();
        Write(folder, "ios/Podfile", "target 'App' do\n  pod 'LibB'\nend\n");

        // UseCloudStorage with UseMinioStorage sends the records to LocalServerUrl with the given
        // region and keys.
        OfflineRun.Offline(folder, new Dictionary<string, string>
        {
            ["PATH"] = OfflineRun.SystemPath, ["UseCloudStorage"] = "true", ["BucketName"] = "records", ["UseMinioStorage"] = "true",
            ["LocalServerUrl"] = server.Url, ["LocalRegion"] = "us-east-1", ["LocalAccessKey"] = "a", ["LocalSecretKey"] = "b"
        });

        // list-type=2 asks for an S3 ListObjectsV2 listing, which comes back as XML; Key elements
        // are matched by local name because they carry a namespace.
        var listing = System.Xml.Linq.XDocument.Parse(await http.GetStringAsync($"{server.Url}/records?list-type=2"));
        var key = Assert.Single(listing.Descendants().Where(e => e.Name.LocalName == "Key")).Value;
        // There is exactly one object: a 36-character identifier, the command-execution folder,
        // then a 36-character name ending in .txt.
        Assert.Matches("^[0-9a-f-]{36}/command-execution/[0-9a-f-]{36}\\.txt$", key);
        // The stored record names the command that ran, here pod's version check.
        Assert.Contains("Command: pod --version", await http.GetStringAsync($"{server.Url}/records/{key}"));
    }
}
