/*
 * Writes a whole string into a stream through a temporary StreamWriter, then flushes it. Any
 * failure is logged and rethrown.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;

namespace ScaAppClient.Extensions
{
    public static class StreamWriterExtensions
    {
        public static async Task WriteStringToStream(
            this Stream fileStream,
            IExtendedLogger logger,
            string value)
        {
            try
            {
                // The writer is built without leaveOpen, so disposing it at the end of the block
                // also disposes fileStream, and the caller cannot reuse it.
                await using var streamWriter = new StreamWriter(fileStream);
                await streamWriter.WriteAsync(value);
                await streamWriter.FlushAsync();
            }
            catch (Exception ex)
            {
                logger.Error("Something went wrong writing sast results to zip.", ex);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }
    }
}
