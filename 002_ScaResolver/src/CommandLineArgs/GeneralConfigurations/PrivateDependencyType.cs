/*
 * Checks a private dependency type name against a fixed list of nine ecosystems, ignoring case. It
 * returns the list's own spelling, or throws when the name is unknown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
namespace ScaResolver.CommandLineArgs.GeneralConfigurations;

public static class PrivateDependencyType
{
    private const string Npm = "Npm";
    private const string Nuget = "Nuget";
    private const string Maven = "Maven";
    private const string Python = "Python";
    private const string Php = "Php";
    private const string Ios = "Ios";
    private const string Go = "Go";
    private const string Cpp = "Cpp";
    private const string Ruby = "Ruby";

    private static readonly IEnumerable<string> PrivateDependencyTypes = new List<string> {
        Npm,
        Nuget,
        Maven,
        Php,
        Python,
        Ios,
        Go,
        Cpp,
        Ruby
    };

    public static string Validate(string value)
    {
        // Null, empty or whitespace input returns an empty string instead of throwing.
        if (string.IsNullOrWhiteSpace(value)) return string.Empty;

        // Both sides are lowered with the invariant culture, so "NPM", "npm" and "Npm" all return
        // "Npm". SingleOrDefault cannot find two matches, because no two listed names are equal
        // once lowered.
        var result = PrivateDependencyTypes.SingleOrDefault(x => x.ToLower(CultureInfo.InvariantCulture).Equals(value.ToLower(CultureInfo.InvariantCulture)));
        if (string.IsNullOrWhiteSpace(result))
        {
            // The message lists every accepted name, in list order.
            throw new ArgumentException($"--private-dependency-type: {value} is not valid. Please specify one of: " + string.Join(", ", PrivateDependencyTypes));
        }

        return result;
    }
}
