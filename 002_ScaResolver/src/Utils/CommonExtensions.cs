using System;
using System.Collections.Generic;
using System.Linq;

namespace ScaResolver.Utils;

/// <summary>
/// Commons extension methods
/// </summary>
public static class CommonExtensions
{
    /// <summary>
    /// Removes leading and trailing whitespace for each element
    /// </summary>
    /// <param name="value">The enumerable values to trim</param>
    /// <returns>Trimmed enumerable</returns>
    public static IEnumerable<string> Trim(this IEnumerable<string> value)
    {
        return value?.Select(x => x.Trim());
    }

    /// <summary>
    /// Returns the replacement when value is null or equals defaultValue. Example: 0.Or(5) gives 5,
    /// and false.Or(true) gives true.
    /// </summary>
    public static T Or<T>(this T value, T replacement, T defaultValue = default)
    {
        return value == null ? replacement : (value.Equals(defaultValue) ? replacement : value);
    }

    /// <summary>
    /// The message points the user to -h for help.
    /// </summary>
    public static string ThrowIfNull(this string argument, string argumentName)
    {
        return argument ?? throw new ArgumentException($"\"{argumentName}\" is not configured (-h for help)");
    }
}
