/*
 * Base for string-backed enumeration classes: each instance has a public Key and a protected
 * Value, ToString returns Value, and instances sort by Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Peldera.SourceResolver.Infrastructure;

public abstract class Enumeration : IComparable
{
    protected Enumeration(string key, string value)
    {
        Key = key;
        Value = value;
    }

    public string Key { get; }

    protected string Value { get; }

    public override string ToString() => Value;

    /// <summary>
    /// Reads every public static field declared directly on T, so a field of another type makes the
    /// cast throw.
    /// </summary>
    public static IEnumerable<T> GetAll<T>() where T : Enumeration => typeof(T)
        .GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly)
        .Select(f => f.GetValue(null))
        .Cast<T>();

    public int CompareTo(object other) => string.Compare(Value, ((Enumeration)other)?.Value, StringComparison.InvariantCultureIgnoreCase);
}
