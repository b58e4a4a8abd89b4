/*
 * Regex matching helpers; both methods reject a null or whitespace-only input or pattern with
 * ArgumentException.
 */
using System.Text.RegularExpressions;

namespace Peldera.Infra;

public static class RegexExtensions
{
    public static Match MatchInvariant(string data, string pattern)
    {
        Ensure.NotNullOrWhitespace(nameof(data), data);
        Ensure.NotNullOrWhitespace(nameof(pattern), pattern);

        return Regex.Match(data, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }

    public static bool IsRegexMatch(this string data, string pattern)
    {
        Ensure.NotNullOrWhitespace(nameof(data), data);
        Ensure.NotNullOrWhitespace(nameof(pattern), pattern);

        // Unlike MatchInvariant, this match uses default options, so it is case-sensitive.
        return Regex.Match(data, pattern).Success;
    }
}
