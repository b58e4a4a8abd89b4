/*
 * String helpers for case-insensitive comparison, sampling, joining, JSON detection, re-encoding
 * and renaming; JoinIgnoreNull and TrimFirstChar build ConfigurationProvider's keys and file
 * names.
 */
using System.Text;
using System.Text.RegularExpressions;
using Peldera.Infra;
using Newtonsoft.Json.Linq;

namespace Peldera.Infra;

public static class StringExtensions
{
    public static bool ContainsIgnoreCase(this string value1, string value2) =>
        value1.Contains(value2, StringComparison.InvariantCultureIgnoreCase);

    public static bool EqualsIgnoreCase(this string value1, string value2)
    {
        if (value1 == null && value2 == null)
        {
            return true;
        }

        if (value1 == null || value2 == null)
        {
            return false;
        }

        return value1.Equals(value2, StringComparison.InvariantCultureIgnoreCase);
    }

    public static bool IsNullOrWhitespace(this string value) => string.IsNullOrWhiteSpace(value);

    /// <summary>
    /// Tabs and line breaks are removed without inserting spaces, so "a\r\nb" becomes "ab".
    /// </summary>
    public static string ToFlatSingleLine(this string value) => Regex.Replace(value, @"\t|\n|\r", string.Empty);

    private const char Delimiter = ',';
    private const int SampleSize = 50;

    public static string ToDelimitedString(this IEnumerable<string> value) => string.Join<string>(Delimiter, value);

    public static bool IsWellFormedAbsoluteUrl(this string url) => Uri.IsWellFormedUriString(url, UriKind.Absolute);

    public static string GetSample(this string value, int sampleSize = SampleSize)
    {
        // A string shorter than sampleSize, or any string when the size is negative, comes back
        // whole; a 120-character string with the default gives its first 50 characters.
        if (value.Length < sampleSize || sampleSize < 0)
        {
            return value;
        }

        return value.Substring(0, sampleSize);
    }

    public static string JoinWithSeparator(this string value, string other, char separator)
    {
        // The separator is added only when value does not already end with it, so "a" or "a/"
        // joined with "b" on '/' both give "a/b".
        if (!value.EndsWith(separator))
        {
            return $"{value}{separator}{other}";
        }

        return value + other;
    }

    /// <summary>
    /// At most one leading occurrence is removed: IDbConfig gives DbConfig.
    /// </summary>
    public static string TrimFirstChar(this string value, char charToTrim) =>
        value.StartsWith(charToTrim) ? value.Substring(1) : value;

    public static Stream ToStream(this string value)
    {
        var stream = new MemoryStream();
        // The writer is not disposed, because disposing it would close the returned stream; the
        // text is written in UTF-8.
        var writer = new StreamWriter(stream);
        writer.Write(value);
        writer.Flush();
        stream.Position = 0;
        return stream;
    }

    public static string JoinIgnoreNull(this string value, string other, char separator)
    {
        if (value == null)
        {
            return other;
        }

        // Two nulls give null; (null, "Db") gives "Db", and ("Db", "Host") with '.' gives
        // "Db.Host".
        return other == null ? value : string.Join(separator, value, other);
    }

    public static bool IsJson(this string input)
    {
        input = input.Trim();
        // Only text wrapped in braces or brackets reaches the parser, so scalar JSON such as 42
        // returns false.
        if ((!input.StartsWith("{") || !input.EndsWith("}")) && (!input.StartsWith("[") || !input.EndsWith("]")))
        {
            return false;
        }

        try
        {
            JToken.Parse(input);
            return true;
        }
        catch (Newtonsoft.Json.JsonReaderException _)
        {
            return false;
        }
    }

    public static string EncodeString(this string value, Encoding targetEncoding)
    {
        var byteArray = Encoding.UTF8.GetBytes(value);
        // Characters the target encoding cannot represent are replaced by its fallback; "é"
        // converted to ASCII comes back as "?".
        var convertedByteArray = Encoding.Convert(Encoding.UTF8, targetEncoding, byteArray);
        return targetEncoding.GetString(convertedByteArray);
    }

    public static bool IsGuid(this string value) => Guid.TryParse(value, out var _);

    public static string ConvertCamelCaseToUnderscore(this string camelCaseString) =>
        string.Concat(camelCaseString.Select((x, i) => i > 0 && char.IsUpper(x) ? "_" + x.ToString() : x.ToString()))
            .ToLower();
}
