/*
 * Runs an S3 service wrapper and a MinIO client against a local S3-compatible server process that
 * each test instance starts. One settings object implements every configuration interface both
 * clients need and carries the server URL, which is how each client finds the server. The S3 test
 * resolves its service from the registrar through Autofac; the MinIO test builds its client
 * directly and must create its bucket before storing.
 */
using System.Text;
using Autofac;
using Peldera.Infra;
using Peldera.Infra.Exceptions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.S3Storage;
using Xunit;

namespace Security.Tests.Storage;

/// <summary>
/// 005's S3StorageService (AWSSDK.S3) and 022's MinioClient (Minio SDK) against the S3 stand-in
/// (S3Server.dll started as a process), pointed at it only through their settings.
/// </summary>
public sealed class StorageClientTests : IDisposable
{
    /// <summary>
    /// One object serves all four interfaces; ExtractRelativePathFromLink returns the link
    /// unchanged.
    /// </summary>
    private sealed class StandInSettings : ILocalStorageServiceConfiguration, IStorageConfig, IMinioStorageConfiguration, IPresignedUrlGenerator
    {
        public string LocalAccessKey => "test-access-key";
        public string LocalSecretKey => "test-secret-key";
        public string LocalRegion => "us-east-1";
        public string LocalServerUrl { get; set; }
        public string BucketName => "minio-bucket";
        public bool EnableCommandOutputStorage { get; set; }
        public bool UseMinioStorage { get; set; } = true;
        public string ExtractRelativePathFromLink(string link) => link;
    }

    /// <summary>
    /// Each test instance starts its own server, which Dispose stops.
    /// </summary>
    private readonly StandInProcess _server = new("S3Server.dll");
    private readonly StandInSettings _settings;

    public StorageClientTests() => _settings = new StandInSettings { LocalServerUrl = _server.Url };

    public void Dispose() => _server.Dispose();

    [Fact]
    public async Task S3StorageServiceUploadsListsDownloadsAndSignsALink()
    {
        using var http = new HttpClient();
        // The service has no bucket creation of its own.
        (await http.PutAsync($"{_server.Url}/scans", null)).EnsureSuccessStatusCode();
        var builder = new ContainerBuilder();
        builder.RegisterModule(new S3StorageServiceRegistrar());
        builder.RegisterInstance(_settings).As<ILocalStorageServiceConfiguration>().As<IStorageConfig>();
        builder.RegisterInstance(LogManager.GetLogger(typeof(StorageClientTests))).As<IExtendedLogger>();
        using var container = builder.Build();
        var storage = container.Resolve<IS3StorageService>();
        var bytes = Encoding.UTF8.GetBytes("{\"dependencies\":[]}");

        // The second upload to the same key does not replace the first: the read below still gets
        // "first".
        await storage.UploadObjectAsync("first", "results/a.txt", "scans");
        await storage.UploadObjectAsync("second", "results/a.txt", "scans");
        // Passing overwrite: true for a new key still writes it.
        await storage.UploadFileAsync(new MemoryStream(bytes), "results/b.json", "scans", overwrite: true);

        // A page size of 1 makes the listing follow the continuation token.
        Assert.Equal(new[] { "results/a.txt", "results/b.json" }, await storage.GetDirectoriesListAsync("results", "scans", 1));
        using var kept = new StreamReader((await storage.GetFileStreamAsync("results/a.txt", "scans")).Value);
        Assert.Equal("first", await kept.ReadToEndAsync());

        // With an expiry argument of 5, the link is a presigned URL carrying a Signature
        // parameter, and a plain HttpClient with no credentials fetches the stored bytes through
        // it.
        var link = await storage.GenerateFileLinkAsync("results/b.json", "scans", 5, LinkType.Download);
        Assert.StartsWith($"{_server.Url}/scans/results/b.json?", link);
        Assert.Contains("Signature=", link);
        Assert.Equal(bytes, await http.GetByteArrayAsync(link));

        // A copy holds the source's bytes; a source that is not there is not copied.
        Assert.True(await storage.CopyFileAsync("results/b.json", "copies/b.json", "scans", "scans"));
        Assert.Equal(bytes, await http.GetByteArrayAsync($"{_server.Url}/scans/copies/b.json"));
        Assert.False(await storage.CopyFileAsync("results/missing.json", "copies/m.json", "scans", "scans"));

        // The harmless mistake: a key that is not there.
        Assert.False((await storage.GetFileAsync("results/missing.json", "scans")).HasValue);
        Assert.False(await storage.ExistAsync("results/missing.json", "scans"));
        // Deleting an existing key reports true, and the listing then shows only b.json.
        Assert.True(await storage.DeleteFileAsync("results/a.txt", "scans"));
        Assert.Equal(new[] { "results/b.json" }, await storage.GetDirectoriesListAsync("results", "scans", 100));
    }

    [Fact]
    public async Task MinioClientMakesItsBucketThenStoresListsReadsAndDeletes()
    {
        // The same settings object is passed for both configurations the client takes.
        var client = new MinioClient(_settings, _settings);
        // Before the bucket exists, the upload fails and says so.
        await Assert.ThrowsAsync<StorageException>(() => client.UploadFileAsync(new MemoryStream("early"u8.ToArray()), "logs/run.txt"));
        // The check is expected to return true and leave the bucket in place, after which the same
        // upload succeeds.
        Assert.True(await client.BucketVerification());
        await client.UploadFileAsync(new MemoryStream("hello"u8.ToArray()), "logs/run.txt");

        Assert.True(await client.IsExistsAsync("logs/run.txt"));
        // The recursive listing under logs gives the full key of the stored object.
        Assert.Equal(new[] { "logs/run.txt" }, await client.GetRecursiveDirectoryListAsync("logs"));
        using var file = (await client.GetFileAsync("logs/run.txt")).Value;
        Assert.Equal("hello", await new StreamReader(file.Stream).ReadToEndAsync());

        var saved = Path.GetTempFileName();
        // This overload writes the object to a local path and reports true.
        Assert.True(await client.GetFileAsync("logs/run.txt", saved));
        Assert.Equal("hello", await File.ReadAllTextAsync(saved));
        File.Delete(saved);

        Assert.False((await client.GetFileAsync("logs/missing.txt")).HasValue);
        Assert.True(await client.DeleteFileAsync("logs/run.txt"));
        Assert.False(await client.IsExistsAsync("logs/run.txt"));
    }
}
