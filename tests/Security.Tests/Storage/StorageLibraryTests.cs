/*
 * Exercises several infrastructure pieces on their own: a file-system storage client, a code
 * downloader that retries, a module manager with a periodic task, an action timer and a topology
 * result builder. The module test passes a probe through an Autofac registrar into a module whose
 * constructor registers a 20 ms periodic task, and the probe records start, stop and each tick.
 * Tests that need folders or an HTTP server create their own.
 */
using System.IO.Abstractions;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using Autofac;
using Peldera.Infra;
using Peldera.Logging.Logger;
using Peldera.SourceResolver.Infrastructure.CodeDownloader;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Models.TopologyScan;
using Peldera.SourceResolver.PackageManagersDomain.TopologyResolution;
using Xunit;

namespace Security.Tests.Storage;

/// <summary>
/// The other library jobs of issue 32: FileSystemClient, ProjectCodeDownloader, ModuleManager,
/// ActionPerformanceTracker and TopologyResolution (CertificateUtils needs Windows' LocalMachine\My store).
/// </summary>
public sealed class StorageLibraryTests
{
    /// <summary>
    /// These fields are shared between the test and the worker thread; Ticks is changed with
    /// Interlocked and read with Volatile.
    /// </summary>
    public sealed class Probe { public int Ticks; public bool Started, Stopped; }

    private sealed class Ticker(Probe probe) : RecurrentWorkerBase(TimeSpan.FromMilliseconds(20))
    {
        /// <summary>
        /// Interlocked.Increment keeps the count exact when the task runs on another thread; the
        /// returned count is not used.
        /// </summary>
        public override Task WorkAsync() => Task.FromResult(Interlocked.Increment(ref probe.Ticks));
    }

    public sealed class TickingModule : Peldera.Infra.Module
    {
        private readonly Probe _probe;

        public TickingModule(Probe probe)
        {
            _probe = probe;
            var worker = new Ticker(probe);
            // The worker's own 20 ms interval is handed to the module's scheduler along with its
            // work method.
            RegisterPeriodicTask(worker.WorkAsync, worker.WorkInterval);
        }

        /// <summary>
        /// Task.FromResult of the assignment sets the flag and completes at once.
        /// </summary>
        protected override Task OnStartAsync() => Task.FromResult(_probe.Started = true);
        protected override Task OnStopAsync() => Task.FromResult(_probe.Stopped = true);
    }

    private sealed class ProbeRegistrar(Probe probe) : Autofac.Module
    {
        /// <summary>
        /// The same probe instance is registered, so the module built from the container shares it
        /// with the test.
        /// </summary>
        protected override void Load(ContainerBuilder builder) => builder.RegisterInstance(probe);
    }

    private sealed class Manager : ModuleManager
    {
        public Manager(Probe probe)
        {
            // Loading the probe registrar lets TickingModule's constructor receive the probe.
            LoadAutofacRegistrars(new ProbeRegistrar(probe));
            AddModules(typeof(TickingModule));
        }
    }

    [Fact]
    public async Task FileSystemClientKeepsAnExistingFileUnlessOverwriteIsAsked()
    {
        var root = Directory.CreateTempSubdirectory("storage-").FullName;
        var client = new FileSystemClient(root);
        // The second put to the same key leaves "one" in place, as read back below.
        await client.PutBufferAsObjectAsync("one", "a/b.txt");
        await client.PutBufferAsObjectAsync("two", "a/b.txt");
        await client.UploadFileAsync(new MemoryStream("three"u8.ToArray()), "a/c/d.txt");
        // With overwrite: true the second upload replaces the content, leaving "4".
        await client.UploadFileAsync(new MemoryStream("4"u8.ToArray()), "a/c/d.txt", overwrite: true);

        // Keys come back with forward slashes, relative to the root, including the nested one.
        Assert.Equal(new[] { "a/b.txt", "a/c/d.txt" }, await client.GetRecursiveDirectoryListAsync("a"));
        using (var file = (await client.GetFileAsync("a/b.txt")).Value)
        {
            Assert.Equal("one", await new StreamReader(file.Stream).ReadToEndAsync());
        }

        Assert.Equal("4", await File.ReadAllTextAsync(Path.Combine(root, "a", "c", "d.txt")));
        Assert.False((await client.GetFileAsync("a/missing.txt")).HasValue);
        Assert.True(await client.DeleteFileAsync("a/b.txt"));
        Assert.False(await client.IsExistsAsync("a/b.txt"));
        Directory.Delete(root, true);
    }

    [Fact]
    public async Task ProjectCodeDownloaderRetriesAFailedDownloadThenUnpacksTheArchive()
    {
        // leaveOpen true keeps the MemoryStream usable after the archive is disposed, which is
        // when the archive is written out in full.
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        using (var entry = archive.CreateEntry("src/package.json").Open())
            entry.Write("{\"name\":\"app\"}"u8);

        // A free port is found the same way StandInProcess finds one, then HttpListener binds it.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var requests = 0;
        var server = Task.Run(async () =>
        {
            // The first request fails, the retry gets the archive.
            for (; requests < 2; requests++)
            {
                var response = (await listener.GetContextAsync()).Response;
                // Request 0 gets 503 with an empty body; request 1 gets 200 with the zip bytes.
                response.StatusCode = requests == 0 ? 503 : 200;
                response.Close(requests == 0 ? [] : zip.ToArray(), false);
            }
        });
        var target = Path.Combine(Directory.CreateTempSubdirectory("project-").FullName, "code");
        var downloader = new ProjectCodeDownloader(LogManager.GetLogger(typeof(ProjectCodeDownloader)), new CancellationTokenProvider(), new FileSystem(), 1);
        await downloader.DownloadAndExtractCode(new ScanArguments { ProjectDownloadUrl = new Uri($"http://127.0.0.1:{port}/project.zip") }, target);
        // Awaiting the server task makes sure both requests were served before the counter is
        // checked.
        await server;
        Assert.Equal(2, requests);
        Assert.Equal("{\"name\":\"app\"}", await File.ReadAllTextAsync(Path.Combine(target, "src", "package.json")));
        Directory.Delete(Path.GetDirectoryName(target)!, true);
    }

    [Fact]
    public async Task ModuleManagerStartsItsModulesTasksAndStopsThemThroughItsToken()
    {
        var probe = new Probe();
        var manager = new Manager(probe);

        await manager.StartAsync();
        Assert.True(probe.Started);
        // The periodic task of the module runs once the manager has started.
        await Task.Run(async () => { while (Volatile.Read(ref probe.Ticks) < 3) await Task.Delay(20); }).WaitAsync(TimeSpan.FromSeconds(5));
        // A second start on a running manager is expected to throw ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(manager.StartAsync);
        await manager.StopAsync().WaitAsync(TimeSpan.FromSeconds(5));
        Assert.True(probe.Stopped);
        // The tick count is sampled after stop and must be unchanged 100 ms later, five intervals
        // on.
        var ticks = Volatile.Read(ref probe.Ticks);
        await Task.Delay(100);
        Assert.Equal(ticks, Volatile.Read(ref probe.Ticks));
    }

    [Fact]
    public void ActionPerformanceTrackerSamplesOnlyWhileRunningAndRecordsTheOutcome()
    {
        var tracker = new ActionPerformanceTracker("resolve", new { file = "package.json" });
        // Sampling before StartTracking throws, and so do starting twice and stopping twice.
        Assert.Throws<InvalidOperationException>(() => tracker.TakeSample("too early"));
        tracker.StartTracking();
        Assert.Throws<InvalidOperationException>(tracker.StartTracking);
        Thread.Sleep(30);
        var download = tracker.TakeSample("download");
        Thread.Sleep(30);
        var extract = tracker.TakeSample("extract");
        tracker.StopTracking(ActionStatus.Succeeded);

        Assert.True(download.SampleIntervalMillisecond >= 30);
        // The second interval gets a looser 25 ms lower bound and must be shorter than the time
        // since start, which also includes the first interval.
        Assert.True(extract.SampleIntervalMillisecond >= 25 && extract.SampleIntervalMillisecond < extract.TimeFromStartMillisecond);
        Assert.Equal(ActionStatus.Succeeded, tracker.TrackingContext.Status);
        // Two 30 ms sleeps make the total at least 60 ms.
        Assert.True(tracker.TrackingContext.ElapsedMilliseconds >= 60);
        Assert.Throws<InvalidOperationException>(() => tracker.StopTracking(ActionStatus.Failed));
    }

    [Fact]
    public void TopologyResultBuilderKeepsOneNodePerProjectAndOneLinkPerPair()
    {
        // Each call builds a fresh project with Guid.Empty, so the builder is expected to assign a
        // real id and match repeats by their values.
        static TopologyProject Project(string name) => new(Guid.Empty, name, "1.0", $"{name}/{name}.csproj", TopologyModuleType.CSharp);
        var builder = new TopologyResultBuilderService(new TopologyManager());

        var app = builder.AddProject(Project("App"));
        // Adding an equal project again returns the id given the first time.
        Assert.Equal(app, builder.AddProject(Project("App")));
        builder.AddChildProject(Project("App"), Project("Lib"));
        // The repeated link and the App to App self link add nothing, and a parent that was never
        // added makes no node or link.
        builder.AddChildProject(Project("App"), Project("Lib"));
        builder.AddChildProject(Project("App"), Project("App"));
        builder.AddChildProject(Project("Missing"), Project("Other"));

        // EndResolutionResult gives one result holding both projects and the single App to Lib
        // link.
        var result = Assert.Single(builder.EndResolutionResult());
        Assert.NotEqual(Guid.Empty, app);
        Assert.Equal(new[] { "App", "Lib" }, result.TopologyProjects.Select(p => p.Name).Order());
        var link = Assert.Single(result.TopologyLinks);
        Assert.Equal((app, result.TopologyProjects.Single(p => p.Name == "Lib").Id), (link.From, link.To));
    }
}
