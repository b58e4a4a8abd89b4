// 022 Peldera.Infra MinioClient: stores a file in a bucket and reads it back from an S3-compatible
// server named by STORAGE_URL, e.g. the stand-in:
//   dotnet stubs/S3Server/…/S3Server.dll --urls http://127.0.0.1:9000 &
//   STORAGE_URL=http://127.0.0.1:9000 dotnet run --project examples/StorageExample
using System.Text;
using Peldera.Infra;

// MinioClient gets the one Settings object twice, as its storage configuration and as its
// presigned URL generator. The bucket is verified first, and the program returns 1 if verification
// yields false or the server does not answer. A text file is then uploaded and the keys under
// "examples" are listed. The file is read back, printed and disposed, and the program returns 0.
var url = Environment.GetEnvironmentVariable("STORAGE_URL") ?? "http://127.0.0.1:9000";
var settings = new Settings(url);
var client = new MinioClient(settings, settings);

try
{
    // Only HttpRequestException is caught, and only around this check; failures in later calls
    // propagate out of the program.
    if (!await client.BucketVerification())
    {
        Console.Error.WriteLine($"The bucket could not be made at {url}");
        return 1;
    }
}
catch (HttpRequestException e)
{
    Console.Error.WriteLine($"No storage answering at {url}: {e.Message}");
    return 1;
}

// overwrite: true lets repeated runs replace the same key instead of failing on it.
await client.UploadFileAsync(new MemoryStream(Encoding.UTF8.GetBytes("hello from StorageExample")), "examples/hello.txt", overwrite: true);
Console.WriteLine("Stored: " + string.Join(", ", await client.GetRecursiveDirectoryListAsync("examples")));

var file = await client.GetFileAsync("examples/hello.txt");
// An empty result means the read failed, so the program exits with 1 before touching Value.
if (!file.HasValue)
{
    Console.Error.WriteLine("The stored file could not be read back");
    return 1;
}

using (file.Value)
{
    Console.WriteLine("Read back: " + await new StreamReader(file.Value.Stream).ReadToEndAsync());
}

return 0;

sealed record Settings(string LocalServerUrl) : IMinioStorageConfiguration, IPresignedUrlGenerator
{
    public string BucketName => "storage-example";
    public string LocalRegion => "us-east-1";
    /// <summary>
    /// Both keys fall back to fixed example values when STORAGE_ACCESS_KEY or STORAGE_SECRET_KEY is
    /// unset.
    /// </summary>
    public string LocalAccessKey => Environment.GetEnvironmentVariable("STORAGE_ACCESS_KEY") ?? "example-access-key";
    public string LocalSecretKey => Environment.GetEnvironmentVariable("STORAGE_SECRET_KEY") ?? "example-secret-key";
    /// <summary>
    /// The link is returned unchanged as the relative path.
    /// </summary>
    public string ExtractRelativePathFromLink(string link) => link;
}
