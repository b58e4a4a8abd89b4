/*
 * Pre-release part of a version ("alpha.1"): Clean drops leading zeros from numeric identifiers,
 * Compare orders by semver precedence (no pre-release ranks above any pre-release; identifiers are
 * compared in turn, numbers numerically and below text; a shorter list ranks lower on a tie).
 */
using System.Numerics;

namespace Peldera.Infra;

public static class GlobalPreReleaseVersion
{
    public static string Clean(string input)
    {
        if (input == null)
        {
            return null;
        }

        return string.Join(".", input.Split('.').Select(part =>
            BigInteger.TryParse(part, System.Globalization.NumberStyles.None, null, out var number) ? number.ToString() : part));
    }

    public static int Compare(string a, string b)
    {
        if (a == null && b == null)
        {
            return 0;
        }

        if (a == null)
        {
            return 1;
        }

        if (b == null)
        {
            return -1;
        }

        var aParts = a.Split('.');
        var bParts = b.Split('.');
        for (var i = 0; i < Math.Min(aParts.Length, bParts.Length); i++)
        {
            var aIsNumber = BigInteger.TryParse(aParts[i], System.Globalization.NumberStyles.None, null, out var aNumber);
            var bIsNumber = BigInteger.TryParse(bParts[i], System.Globalization.NumberStyles.None, null, out var bNumber);
            int result;
            if (aIsNumber && bIsNumber)
            {
                result = aNumber.CompareTo(bNumber);
            }
            else if (aIsNumber != bIsNumber)
            {
                result = aIsNumber ? -1 : 1;
            }
            else
            {
                result = string.CompareOrdinal(aParts[i], bParts[i]);
            }

            if (result != 0)
            {
                return Math.Sign(result);
            }
        }

        return aParts.Length.CompareTo(bParts.Length);
    }
}
