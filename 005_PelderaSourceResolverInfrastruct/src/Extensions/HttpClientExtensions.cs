using System.IO.Abstractions;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Infrastructure.Extensions;

public static class HttpClientExtensions
{
    /// <summary>
    /// Streams the response into fileName without buffering the whole body in memory.
    /// </summary>
    public static async Task DownloadFileTaskAsync(this HttpClient client, IFileSystem fileSystem,
            System.Uri uri, string fileName, CancellationToken cancellationToken)
        {
            await using var s = await client.GetStreamAsync(uri, cancellationToken);
            // Create truncates an existing file, so a shorter download over an existing longer file
            // leaves no old bytes at the end.
            await using var fs = fileSystem.FileStream.New(fileName, System.IO.FileMode.Create);
            await s.CopyToAsync(fs, cancellationToken);
        }
}
