/*
 * Copies a stream into a new MemoryStream that is rewound to zero and owned by the caller, and
 * reads streams as bytes or as UTF-8 text.
 */
using System.Text;

namespace Peldera.Infra;

public static class StreamExtensions
{
    public static async Task<MemoryStream> CopyToNewMemoryStreamAsync(this Stream value, bool resetOriginal = true)
    {
        var memoryStream = new MemoryStream();
        // The copy runs from the current position to the end; with resetOriginal set, the source
        // must be seekable or Seek throws.
        await value.CopyToAsync(memoryStream);
        if (resetOriginal)
        {
            value.Seek(0, SeekOrigin.Begin);
        }

        memoryStream.Seek(0, SeekOrigin.Begin);
        return memoryStream;
    }

    public static async Task<string> ToStringAsync(this Stream value)
    {
        var encoding = Encoding.UTF8;
        var bytes = await (await value.CopyToNewMemoryStreamAsync(false)).ToBytesAsync();
        return encoding.GetString(bytes);
    }

    public static async Task<byte[]> ToBytesAsync(this Stream value) =>
        (await value.CopyToNewMemoryStreamAsync(false)).ToArray();
}
