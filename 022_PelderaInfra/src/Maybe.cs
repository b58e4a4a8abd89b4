/*
 * An optional value: None or Set(value). Map and MapAsync transform a present value and pass None
 * through; ToMaybe turns null into None.
 */
namespace Peldera.Infra;

public readonly struct Maybe<T> : IEquatable<Maybe<T>>
{
    /// <summary>
    /// Holds the value only when HasValue is true; None leaves it at default(T).
    /// </summary>
    private readonly T _value;

    /// <summary>
    /// The only place HasValue becomes true, so Set(null) yields a present null rather than None.
    /// </summary>
    private Maybe(T value)
    {
        _value = value;
        HasValue = true;
    }

    /// <summary>
    /// The struct's default has HasValue false, so an uninitialised Maybe field also reads as None.
    /// </summary>
    public static Maybe<T> None => default;

    public static Maybe<T> Set(T value) => new Maybe<T>(value);

    public bool HasValue { get; }

    public T Value => HasValue ? _value : throw new InvalidOperationException($"{nameof(Maybe<T>)} has no value");

    public Maybe<TResult> Map<TResult>(Func<T, TResult> map) =>
        HasValue ? Maybe<TResult>.Set(map(_value)) : Maybe<TResult>.None;

    public async Task<Maybe<TResult>> MapAsync<TResult>(Func<T, Task<TResult>> mapAsync) =>
        HasValue ? Maybe<TResult>.Set(await mapAsync(_value)) : Maybe<TResult>.None;

    public TResult Case<TResult>(Func<T, TResult> some, Func<TResult> none) => HasValue ? some(_value) : none();

    public T ValueOrDefault(T defaultValue = default) => HasValue ? _value : defaultValue;

    /// <summary>
    /// Two Nones are equal regardless of the stored field; two present values are compared with the
    /// default comparer for T.
    /// </summary>
    public bool Equals(Maybe<T> other) =>
        HasValue == other.HasValue && (!HasValue || EqualityComparer<T>.Default.Equals(_value, other._value));

    public override bool Equals(object obj) => obj is Maybe<T> other && Equals(other);

    public override int GetHashCode() => HasValue ? EqualityComparer<T>.Default.GetHashCode(_value) : 0;

    public static bool operator ==(Maybe<T> left, Maybe<T> right) => left.Equals(right);

    public static bool operator !=(Maybe<T> left, Maybe<T> right) => !left.Equals(right);

    public override string ToString() => HasValue ? $"Some({_value})" : "None";
}

public static class MaybeExtensions
{
    /// <summary>
    /// Unlike Set, turns null into None; a non-nullable value type is never null, so 0 becomes
    /// Set(0).
    /// </summary>
    public static Maybe<T> ToMaybe<T>(this T value) => value == null ? Maybe<T>.None : Maybe<T>.Set(value);

    /// <summary>
    /// Stops at the first item; an empty sequence gives None, but a null first item gives
    /// Set(null), not None.
    /// </summary>
    public static Maybe<T> FirstOrNone<T>(this IEnumerable<T> source)
    {
        foreach (var item in source)
        {
            return Maybe<T>.Set(item);
        }

        return Maybe<T>.None;
    }
}
