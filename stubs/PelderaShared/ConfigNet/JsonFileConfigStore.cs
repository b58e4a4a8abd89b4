/*
 * Stands in for the Config.Net package (not served here): reads a JSON file and serves values by
 * dotted key ("Parent.Child"), arrays as "Name.$l" / "Name[i]" or comma-joined under "Name".
 */
using Newtonsoft.Json.Linq;

namespace Config.Net.Json.Stores
{
    public class JsonFileConfigStore : IConfigStore
    {
        private readonly JObject _root;

        public JsonFileConfigStore(string path, bool throwOnFileNotFound)
        {
            if (!File.Exists(path))
            {
                if (throwOnFileNotFound)
                {
                    throw new FileNotFoundException($"Configuration file not found: {path}", path);
                }

                _root = new JObject();
                return;
            }

            _root = JObject.Parse(File.ReadAllText(path));
        }

        public bool CanRead => true;
        public bool CanWrite => false;
        public string Name => "json";

        public string Read(string key)
        {
            if (key == null)
            {
                return null;
            }

            if (key.EndsWith(".$l"))
            {
                return Find(key.Substring(0, key.Length - 3)) is JArray lengthArray ? lengthArray.Count.ToString() : null;
            }

            var token = Find(key);
            return token switch
            {
                null => null,
                JValue { Type: JTokenType.Null } => null,
                JValue value => Convert.ToString(value.Value, System.Globalization.CultureInfo.InvariantCulture),
                JArray array => string.Join(",", array.Select(item => item.ToString())),
                _ => token.ToString()
            };
        }

        public void Write(string key, string value) => throw new NotSupportedException("JsonFileConfigStore is read-only");

        private JToken Find(string key)
        {
            JToken current = _root;
            foreach (var part in key.Split('.'))
            {
                var name = part;
                int? index = null;
                var bracket = part.IndexOf('[');
                if (bracket > 0 && part.EndsWith("]"))
                {
                    name = part.Substring(0, bracket);
                    index = int.Parse(part.Substring(bracket + 1, part.Length - bracket - 2));
                }

                current = (current as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);
                if (index.HasValue)
                {
                    current = current is JArray array && index.Value < array.Count ? array[index.Value] : null;
                }

                if (current == null)
                {
                    return null;
                }
            }

            return current;
        }

        public void Dispose()
        {
        }
    }
}
