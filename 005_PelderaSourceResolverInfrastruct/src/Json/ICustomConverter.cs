/*
 * Serializes objects to a stream or JSON file and deserializes typed values from a string, file or
 * stream; only reading from a stream is synchronous.
 */
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Infrastructure.Json
{
    public interface ICustomConverter
    {
        Task SerializeToStream(object value, System.IO.Stream fileStream);
        Task SerializeToJsonFile(object value, string fullPath);
        Task<T> DeserializeFromString<T>(string fileContent);
        Task<T> DeserializeFromJsonFile<T>(string fullPath);
        T DeserializeFromStream<T>(System.IO.Stream fileStream);
    }
}
