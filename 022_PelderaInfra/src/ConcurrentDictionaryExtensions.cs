/*
 * Removes a key and discards its value, returning false when the key was absent.
 */
using System.Collections.Concurrent;

namespace Peldera.Infra;

public static class ConcurrentDictionaryExtensions
{
    public static bool TryRemove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key)
    {
        Ensure.NotNull(nameof(dictionary), dictionary);
        return dictionary.TryRemove(key, out _);
    }
}
