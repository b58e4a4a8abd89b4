/*
 * Merges second into source in place, and values from second overwrite matching keys. A null
 * source gives a new copy of second, or an empty dictionary if second is also null. When second
 * IsNullOrEmpty, source comes back unchanged.
 */
using System.Collections.Generic;
using Peldera.Infra;
using MoreLinq.Extensions;

namespace Peldera.SourceResolver.Infrastructure.Utils;

public static class DictionaryExtensions
{
    public static IDictionary<TKey, TValue> OverrideWithValuesFrom<TKey, TValue>(
        this IDictionary<TKey, TValue> source,
        IDictionary<TKey, TValue> second)
    {
        if (source is null)
        {
            return second is not null ? new Dictionary<TKey, TValue>(second) : new Dictionary<TKey, TValue>();
        }

        if (second.IsNullOrEmpty())
        {
            return source;
        }

        second.ForEach(variable => source[variable.Key] = variable.Value);
        return source;
    }
}
