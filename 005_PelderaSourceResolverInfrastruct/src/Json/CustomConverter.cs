/*
 * Serializes objects to JSON and back with a default Newtonsoft serializer, over files of the
 * injected file system, caller streams or strings. Every method logs an error with the exception
 * and rethrows it, so failures still reach the caller.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Newtonsoft.Json;

namespace Peldera.SourceResolver.Infrastructure.Json
{
    public sealed class CustomConverter : ICustomConverter
    {
        private readonly IFileSystem _fileSystem;
        private readonly IExtendedLogger _logger;

        public CustomConverter(IFileSystem fileSystem, IExtendedLogger logger)
        {
            _fileSystem = fileSystem;
            _logger = logger;
        }

        public async Task SerializeToStream(object value, Stream fileStream)
        {
            try
            {
                // Disposing the writer here also closes the caller's stream, so it cannot be used
                // after this returns.
                await using var streamWriter = new StreamWriter(fileStream);
                await using var jsonWriter = new JsonTextWriter(streamWriter);
                var jsonSerializer = new JsonSerializer();

                jsonSerializer.Serialize(jsonWriter, value);
                // Flushing before the writers are disposed pushes the buffered JSON into the
                // stream.
                await jsonWriter.FlushAsync();
            }
            catch (Exception e)
            {
                _logger.Error($"Something went wrong serializing the object.", e, null);
                throw;
            }
        }

        public async Task SerializeToJsonFile(object value, string fullPath)
        {
            try
            {
                // FileMode.Create truncates an existing file, so a shorter object leaves no
                // trailing bytes from an earlier, longer one.
                await using var fileStream = _fileSystem.File.Open(fullPath, FileMode.Create);
                await using var streamWriter = new StreamWriter(fileStream);
                await using var jsonWriter = new JsonTextWriter(streamWriter);
                var jsonSerializer = new JsonSerializer();

                jsonSerializer.Serialize(jsonWriter, value);
                await jsonWriter.FlushAsync();
            }
            catch (Exception e)
            {
                _logger.Error($"Something went wrong serializing the object.", e, null);
                throw;
            }
        }

        public async Task<T> DeserializeFromString<T>(string fileContent)
        {
            try
            {
                // The string is written into a memory stream and rewound to position 0 before
                // reading; otherwise the reader would start at the end and see no JSON.
                var s = await GenerateStreamFromString(fileContent);
                await using var fileStream = s;
                using var streamReader = new StreamReader(fileStream);
                await using var jsonReader = new JsonTextReader(streamReader);
                var jsonSerializer = new JsonSerializer();
                return jsonSerializer.Deserialize<T>(jsonReader);
            }
            catch (Exception e)
            {
                _logger.Error($"Something went wrong deserializing from string.", e, null);
                throw;
            }
        }
        public async Task<T> DeserializeFromJsonFile<T>(string fullPath)
        {
            try
            {
                // FileMode.Open requires the file to exist; a missing path throws, is logged with
                // the path and rethrown.
                await using var fileStream = _fileSystem.File.Open(fullPath, FileMode.Open);
                using var streamReader = new StreamReader(fileStream);
                await using var jsonReader = new JsonTextReader(streamReader);
                var jsonSerializer = new JsonSerializer();
                // A file holding only the JSON literal null deserializes to null for reference
                // types.
                return jsonSerializer.Deserialize<T>(jsonReader);
            }
            catch (Exception e)
            {
                _logger.Error("Something went wrong deserializing the file. File path: " + fullPath, e, null);
                throw;
            }
        }

        public T DeserializeFromStream<T>(Stream fileStream)
        {
            try
            {
                // Disposing the reader closes the caller's stream as well.
                using var streamReader = new StreamReader(fileStream);
                using var jsonReader = new JsonTextReader(streamReader);
                var jsonSerializer = new JsonSerializer();
                return jsonSerializer.Deserialize<T>(jsonReader);
            }
            catch (Exception e)
            {
                _logger.Error("Something went wrong deserializing from the stream.", e, null);
                throw;
            }
        }

        /// <summary>
        /// The writer is not disposed, since disposing it would close the memory stream; the caller
        /// owns and disposes the returned stream.
        /// </summary>
        private static async Task<Stream> GenerateStreamFromString(string content)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            await writer.WriteAsync(content);
            await writer.FlushAsync();
            stream.Position = 0;
            return stream;
        }
    }
}
