/*
 * LINQ-style helpers: null-safe emptiness checks, async iteration, first-or-throw, fixed-size
 * chunking and a nested-loop join.
 */
namespace Peldera.Infra;

public static class EnumerableExtensions
{
    public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> value) => value ?? new List<T>();

    public static async Task ForEachAsync<T>(this IEnumerable<T> value, Func<T, Task> actionAsync)
    {
        await foreach (var _ in value.ToAsyncEnumerable()) { await actionAsync(_); }
    }

    public static T FirstOrThrow<T>(this IEnumerable<T> value, Exception exception)
    {
        // Any and then First enumerate the source twice; the exception object is built by the
        // caller even when it is not thrown.
        if (value.Any())
        {
            return value.First();
        }

        throw exception;
    }

    public static bool IsNullOrEmpty<T>(this IEnumerable<T> value) => value == null || !value.Any();

    /// <summary>
    /// Unlike IsNullOrEmpty, this throws when the source is null.
    /// </summary>
    public static bool None<T>(this IEnumerable<T> value) => !value.Any();

    public static T[] ToSingleItemArray<T>(this T value) => new T[] {value};

    public static bool ContainsIgnoreCase(this IEnumerable<string> collection, string value) =>
        collection.Any(a => a.EqualsIgnoreCase(value));

    public static IEnumerable<IEnumerable<T>> SplitToBulks<T>(this IEnumerable<T> collection, int bulkSize)
    {
        var resultBulks = new List<IEnumerable<T>>();
        // For 7 items with bulkSize 3 there are two whole bulks of 3 and then a remainder bulk of
        // 1; a bulkSize of 0 throws DivideByZeroException.
        var wholesCount = collection.Count() / bulkSize;
        for (var i = 0; i < wholesCount; i++)
        {
            // Bulks are lazy Skip/Take views, so the source is enumerated again for each bulk.
            resultBulks.Add(collection.Skip(i * bulkSize).Take(bulkSize));
        }

        var remainderCount = collection.Count() % bulkSize;
        if (remainderCount > 0)
        {
            resultBulks.Add(collection.Skip(wholesCount * bulkSize).Take(remainderCount));
        }

        return resultBulks;
    }

    public static IEnumerable<TOut> JoinBy<TOut, TLeft, TRight>(this IEnumerable<TLeft> leftCollection,
        IEnumerable<TRight> rightCollection, Func<TLeft, TRight, bool> predicate,
        Func<TLeft, TRight, TOut> output)
    {
        var result = new List<TOut>();
        using (var leftEnumerator = leftCollection.GetEnumerator())
        {
            while (leftEnumerator.MoveNext())
            {
                var left = leftEnumerator.Current;
                // Each left item is paired, in order, with every matching right item: left [1,2]
                // and right [2,3] with l<r give (1,2),(1,3),(2,3); the right side is enumerated
                // once per left item.
                result.AddRange(rightCollection.Where(right => predicate(left, right))
                    .Select(right => output(left, right)));
            }
        }

        return result;
    }
}
