/*
 * Parses and compares semver-like version strings: a strict pattern for major.minor.patch with
 * optional pre-release and build parts, or a loose default pattern that also accepts wildcard
 * parts. A single-character wildcard part is stored as -1 and compares equal to any number, so
 * 1.x.0 equals 1.5.0. Ordering checks major, minor, patch, then GlobalPreReleaseVersion.Compare on
 * the revision, and finally build text; equality and the operators are all built on CompareTo.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Peldera.Infra;

public sealed class GlobalVersion : IComparable<GlobalVersion>, IEquatable<GlobalVersion>
{
    private const int DefaultValue = -1;
    private static readonly Regex StrictRegex =
        new Regex(@"^
            \s*v?
            ([0-9]|[1-9][0-9]+)       # major GlobalVersion
            \.
            ([0-9]|[1-9][0-9]+)       # minor GlobalVersion
            \.
            ([0-9]|[1-9][0-9]+)       # patch GlobalVersion
            (\-([0-9A-Za-z\-\.]+))?   # revision GlobalVersion
            (\+([0-9A-Za-z\-\.]+))?   # build metadata
            \s*
            $", RegexOptions.IgnorePatternWhitespace);

    private static readonly Regex LooseRegex =
        new Regex(@"((?:\d+|[^\s\/,]?)?)\.?((?:\d+|[^\s\/,]?)?)\.?((?:\d+|[^\s\/,]?)?)\-?(([0-9A-Za-z\-\.]+))?(\+?([0-9A-Za-z\-\.]+))?", RegexOptions.IgnorePatternWhitespace);

    /// <summary>
    /// Parts equal to one of *, -, x, X or _ become DefaultValue.
    /// </summary>
    private static Regex _defaultValueIndicators = new Regex(@"^[\*\-xX_]$");
    
    /// <summary>
    /// Kept only when built from a string, so ToString can return the input unchanged.
    /// </summary>
    private readonly string _rawVersion;
    public int Major { get; }
    public int Minor { get; }
    public int Patch { get; }
    public string Revision { get; }
    public string Build { get; }

    public GlobalVersion(string rawVersion, bool loose = true)
    {
        Ensure.NotNull(nameof(rawVersion), rawVersion);
        
        _rawVersion = rawVersion;
        Match match = (loose ? LooseRegex : StrictRegex)
            .Match(rawVersion);
        if (!match.Success)
        {
            throw new ArgumentException("Invalid GlobalVersion string: " + rawVersion);
        }

        // Major is parsed outside the try, so a non-numeric major propagates InvalidCastException
        // to the caller.
        Major = ParseToVersionValue(match.Groups[1].Value);

        try
        {
            Minor = ParseToVersionValue(match.Groups[2].Value);
            // A missing or blank patch leaves Patch at 0.
            if (match.Groups[3].Success && !match.Groups[3].Value.IsNullOrWhitespace())
            {
                Patch = ParseToVersionValue(match.Groups[3].Value);
            }
        }
        catch (InvalidCastException)
        {
            // A non-numeric minor or patch ends construction early: the part that failed stays 0
            // and Revision and Build stay null, with no error raised.
            return;
        }

        if (match.Groups[4].Success)
        {
            string rawRevision = match.Groups[5].Value;
            var cleanedRevision = GlobalPreReleaseVersion.Clean(rawRevision);
            // Only the strict mode rejects a pre-release that GlobalPreReleaseVersion.Clean would
            // change; loose mode keeps the cleaned form.
            if (!loose && rawRevision != cleanedRevision)
            {
                throw new ArgumentException(
                    "Invalid pre-release GlobalVersion: " + rawRevision);
            }

            Revision = cleanedRevision;
        }

        if (match.Groups[6].Success)
        {
            Build = match.Groups[7].Value;
        }
    }

    public GlobalVersion(int major, int minor, int patch, string revision = null, string build = null)
    {
        Major = major;
        Minor = minor;
        Patch = patch;

        Revision = revision;
        Build = build;
    }

    public GlobalVersion BaseGlobalVersion() => new GlobalVersion(Major, Minor, Patch);

    public override string ToString() => _rawVersion ?? Clean();

    /// <summary>
    /// With no revision or build this gives e.g. 1.2.3; otherwise the cleaned revision follows a
    /// dash and the build a plus sign.
    /// </summary>
    public string Clean()
        => $"{Major}.{Minor}.{Patch}" +
            $"{(Revision == null ? "" : "-" + GlobalPreReleaseVersion.Clean(Revision))}" +
            $"{(Build == null ? "" : "+" + Build)}";

    public override int GetHashCode()
    {
        // Only Build goes into the hash: a wildcard part equals any number, and revision equality
        // is decided by GlobalPreReleaseVersion.Compare.
        var hash = 391;

        if (Build != null)
        {
            hash = hash * 23 + StringComparer.InvariantCultureIgnoreCase.GetHashCode(Build);
        }

        return hash;
    }

    public bool Equals(GlobalVersion other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        else
        {
            return CompareTo(other) == 0;
        }
    }

    public int CompareTo(GlobalVersion other)
    {
        if (ReferenceEquals(other, null))
        {
            // Any instance sorts above null.
            return 1;
        }

        // The first non-zero part comparison decides; e.g. 1.2.9 vs 1.3.0 stops at minor with a
        // negative result.
        foreach (var comparisonValue in PartComparisons(other))
        {
            if (comparisonValue != 0)
            {
                return comparisonValue;
            }
        }

        return GlobalPreReleaseVersion.Compare(Revision, other.Revision);
    }

    public override bool Equals(object other) => Equals(other as GlobalVersion);

    public static bool operator ==(GlobalVersion a, GlobalVersion b)
    {
        if (ReferenceEquals(a, null))
        {
            return ReferenceEquals(b, null);
        }

        return a.Equals(b);
    }

    public static bool operator !=(GlobalVersion a, GlobalVersion b) => !(a == b);

    public static bool operator >(GlobalVersion a, GlobalVersion b)
    {
        // Null handling of the operators: null is never greater, is >= only another null, is < any
        // non-null and is always <=.
        if (a == null)
            return false;

        return a.CompareTo(b) > 0;
    }

    public static bool operator >=(GlobalVersion a, GlobalVersion b)
    {
        if (a == null)
            return b == null;

        return a.CompareTo(b) >= 0;
    }

    public static bool operator <(GlobalVersion a, GlobalVersion b)
    {
        if (a == null)
            return b != null;

        return a.CompareTo(b) < 0;
    }

    public static bool operator <=(GlobalVersion a, GlobalVersion b)
    {
        if (a == null)
            return true;

        return a.CompareTo(b) <= 0;
    }

    private IEnumerable<int> PartComparisons(GlobalVersion other)
    {
        // DefaultValue on either side makes that part count as equal.
        yield return Major == DefaultValue || other.Major == DefaultValue ? 0 : Major.CompareTo(other.Major);
        yield return Minor == DefaultValue || other.Minor == DefaultValue ? 0 : Minor.CompareTo(other.Minor);
        yield return Patch == DefaultValue || other.Patch == DefaultValue ? 0 : Patch.CompareTo(other.Patch);

        yield return GlobalPreReleaseVersion.Compare(Revision, other.Revision);

        // lexicographical comparison
        yield return string.Compare(Build, other.Build, StringComparison.InvariantCultureIgnoreCase);
    }

    private int ParseToVersionValue(string rawValue)
    {
        if (_defaultValueIndicators.IsMatch(rawValue))
            return DefaultValue;

        if (!int.TryParse(rawValue, out var rc))
            throw new InvalidCastException();

        return rc;
    }
}
