/*
 * Writes a dictionary as text with one key:value line per entry, and copies entries from one
 * dictionary into another.
 */
using System.Text;
using Peldera.Infra;

namespace Peldera.Infra;

public static class DictionaryExtensions
{
    public static string ToKeyValuePairsString<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
    {
        Ensure.NotNull(nameof(dictionary), dictionary);

        var builder = new StringBuilder();
        foreach (var keyValuePair in dictionary)
        {
            // Every entry ends with a newline, so the text has a trailing newline.
            builder.Append($"{keyValuePair.Key}:{keyValuePair.Value}\n");
        }

        return builder.ToString();
    }

    public static void AddRange<TKey, TValue>(this Dictionary<TKey, TValue> dictionary,
        IDictionary<TKey, TValue> range)
    {
        foreach (var keyValue in range)
        {
            // Add throws when a key is already present, and entries copied before the duplicate
            // remain.
            dictionary.Add(keyValue.Key, keyValue.Value);
        }
    }
}
