/*
 * Serves Config.Net keys from process environment variables, trying the key as written and then in
 * an upper-case underscore form; writes are refused.
 */
using Config.Net;
using Config.Net.Core;

namespace Peldera.Infra;

public sealed class EnvironmentVariablesConfigStore : IConfigStore
{
    public bool CanRead => true;
    public bool CanWrite => false;

    public string Name => "System Environment Variables";

    public string Read(string key)
    {
        if (key == null)
        {
            return null;
        }

        // Variants are tried in order and the first that yields any value wins, so Db.Host is read
        // before DB_HOST.
        foreach (var keyVariant in GetAllKeyVariants(key))
        {
            // Array length and array element key forms understood by FlatArrays are resolved
            // before a plain lookup, with environment variables as their reader.
            if (FlatArrays.IsArrayLength(keyVariant, Environment.GetEnvironmentVariable, out var length))
            {
                return length.ToString();
            }

            if (FlatArrays.IsArrayElement(keyVariant, Environment.GetEnvironmentVariable, out var value))
            {
                return value;
            }

            var result = Environment.GetEnvironmentVariable(keyVariant);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    public void Write(string key, string value) => throw new NotImplementedException("EnvironmentVariablesConfigStore is unable to write configuration");

    private static IReadOnlyCollection<string> GetAllKeyVariants(string key) =>
        new List<string>
        {
            key,
            key.Replace(".", "_").ToUpper()
        };

    public void Dispose()
    {
    }
}
