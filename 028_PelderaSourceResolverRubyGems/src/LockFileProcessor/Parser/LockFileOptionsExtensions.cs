/*
 * Dictionary helpers for option maps: read the first value found under any of several keys, or
 * copy a map without one key.
 */
namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser;

public static class LockFileOptionsExtensions
{
    /// <summary>
    /// Tries the keys in the order given and takes the list of the first key present, then that
    /// list's first element. For example, keys ("a","b") with only b mapped to ["x","y"] gives "x".
    /// No matching key, or an empty list, gives null.
    /// </summary>
    public static string? GetKeyOrDefault(
        this IDictionary<string, IList<string>> options, params string[] key)
    {
        var value = key.Where(options.ContainsKey)
            .Select(k => options[k])
            .FirstOrDefault();

        return value?.FirstOrDefault();
    }

    /// <summary>
    /// Leaves the source dictionary as it is and returns a new one without the key. The removed
    /// value comes back through the out parameter, or default when the key was absent.
    /// </summary>
    public static IDictionary<TKey, TValue> RemoveKey<TKey, TValue>(this IDictionary<TKey, TValue> options, TKey key, out TValue value)
    {
        value = options.TryGetValue(key, out var v) ? v : default!;

        return ShallowClone(options, key);
    }

    private static IDictionary<TKey, TValue> ShallowClone<TKey, TValue>(this IDictionary<TKey, TValue> dict, params TKey[] excludingKeys)
    {
        return dict
            .Where(p => !excludingKeys.Contains(p.Key))
            .ToDictionary(p => p.Key, p => p.Value);
    }
}
