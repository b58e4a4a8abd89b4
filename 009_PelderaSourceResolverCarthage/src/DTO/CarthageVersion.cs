using System;
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Carthage.DTO
{
    /// <summary>
    /// Models Semantic Versioning v2.0.0 so that "weird" Prereleases
    /// and so forth are able to be compared correctly.
    /// Implements the official Semantic Versioning CompareTo method to
    /// see if this instance is outranked by, equal to, or outranks the
    /// comparand.
    /// </summary>
    public sealed class CarthageVersion : ICloneable, IComparable, IComparable<CarthageVersion>, IEquatable<CarthageVersion>
    {
        /// <summary>
        /// Accepts 2 to 4 numeric parts, optionally followed by '-' or '+', a letters-only tag, an
        /// optional '.', and an optional one- or two-part number. For example, "1.2.3-beta.4.1"
        /// gives version 1.2.3, modifier '-', tag "beta", separator ".", pr_major 4, pr_minor 1. A
        /// lone "1" fails because the minor part is required.
        /// </summary>
        private static readonly Regex VersionMatcher = new Regex(@"^(?<version>(?<major>\d+)(\.(?<minor>\d+)(\.(?<build>\d+)(\.(?<revision>\d+))?)?))((?<pr_modifier>[-+])(?<pr_tag>[a-zA-Z]+)(?<pr_number_separator>\.)?(?<prerelease>(?<pr_major>\d+)(\.(?<pr_minor>\d+))?)?)?$", RegexOptions.Compiled);

        private Version MainVersion { get; set; }
        private int? PreReleaseMajor { get; set; }
        private int? PreReleaseMinor { get; set; }
        private string PreReleaseTag { get; set; }
        private char? PreReleaseModifier { get; set; }
        private string PreReleaseNumberSeparator { get; set; }

        /// <summary>
        /// This is the constructor that takes an input string,
        /// which must be a valid version number under the
        /// Semantic Versioning 2.0.0 rules.
        /// </summary>
        /// <param name="input">Version source to parse.</param>
        public CarthageVersion(string input)
        {
            Initialize(input);
        }
        
        /// <summary>
        /// Clones the main version and tag. A null preReleaseTag makes the Clone call throw, but
        /// this instance's own Clone always passes a non-null tag because parsing stores an empty
        /// string when there is no tag.
        /// </summary>
        public CarthageVersion(ICloneable main, char? preReleaseModifier, string preReleaseTag, string preReleaseNumberSeparator, int? preReleaseMajor, int? preReleaseMinor)
        {
            MainVersion = main.Clone() as System.Version;
            PreReleaseTag = preReleaseTag.Clone() as string;
            PreReleaseModifier = preReleaseModifier;
            PreReleaseNumberSeparator = preReleaseNumberSeparator;
            PreReleaseMajor = preReleaseMajor;
            PreReleaseMinor = preReleaseMinor;
        }
    
        /// <summary>
        /// Initializes the SemanticVersion
        /// instance based upon the input provided to the
        /// constructor.
        /// </summary>
        /// <param name="input">A string representing a version number using extended Semantic Version notation.</param>
        /// <exception cref="InvalidOperationException">If input is not a valid SemVer string.</exception>
        private void Initialize(string input)
        {
            //parse the input and fill in all instance variables...
            var match = VersionMatcher.Match(input);
            //check for successful match
            if (!match.Success)
                throw new InvalidOperationException("Input is not a valid Carthage version descriptor");

            // The captured core is always 2 to 4 dotted integers, which System.Version accepts;
            // values beyond int range still make the constructor throw.
            var versionStr = match.Groups["version"].Value;
            MainVersion = new System.Version(versionStr);

            if (match.Groups["pr_modifier"].Success)
            {
                var prereleaseModifier = match.Groups["pr_modifier"].Value;
                PreReleaseModifier = prereleaseModifier[0];
            }
            // Group Value is an empty string when unmatched, so tag and separator are never null
            // after parsing.
            var prereleaseTag = match.Groups["pr_tag"].Value;
            PreReleaseTag = prereleaseTag;
            var prereleaseNumberSeparator = match.Groups["pr_number_separator"].Value;
            PreReleaseNumberSeparator = prereleaseNumberSeparator;

            if (match.Groups["pr_major"].Success)
            {
                // A digit run that overflows int makes int.Parse throw even though the regex
                // matched.
                PreReleaseMajor = int.Parse(match.Groups["pr_major"].Value);
            }

            if (match.Groups["pr_minor"].Success)
            {
                PreReleaseMinor = int.Parse(match.Groups["pr_minor"].Value);
            }
        }
    
        public object Clone() => new CarthageVersion(MainVersion, PreReleaseModifier, PreReleaseTag, PreReleaseNumberSeparator, PreReleaseMajor, PreReleaseMinor);
        
        /// <summary>
        /// The same reference is equal; any other type, including null, ranks lower.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (ReferenceEquals(obj, this))
                return 0;
            if (!(obj is CarthageVersion version))
                return -1;
            return CompareTo(version);
        }
        
        /// <summary>
        /// A null argument throws here on the first dereference.
        /// </summary>
        public int CompareTo(CarthageVersion other)
        {
            //compare major/minor/build/revision 
            var mainCompare = MainVersion.CompareTo(other.MainVersion);
            if (mainCompare != 0)
                return mainCompare;
            //compare prerelease tag
            var prTag =  string.Compare(PreReleaseTag, other.PreReleaseTag, StringComparison.InvariantCulture);
            if (prTag != 0)
                return PreReleaseTag.Length == 0 || other.PreReleaseTag.Length == 0 ? -prTag : prTag;

            // When this instance has no modifier, the result is null and the comparison falls
            // through to the numbers even if the other instance has one.
            int? prModifier = PreReleaseModifier?.CompareTo(other.PreReleaseModifier);

            if (prModifier != null && prModifier != 0)
            {
                return (int) prModifier;
            }
                
            // Pre-release major is checked before minor; the first difference decides.
            var compExpr = new Func<CarthageVersion, int?>[]
            {
                (carthageVersion) => carthageVersion.PreReleaseMajor,
                (carthageVersion) => carthageVersion.PreReleaseMinor
            };

            foreach (var comparer in compExpr)
            {
                //null is less than anything else in this case
                var left = comparer(this);
                var right = comparer(other);

                if (left.HasValue && right.HasValue)
                {
                    //compareTo with contents
                    var compareTo = left.Value.CompareTo(right.Value);
                    if (compareTo != 0)
                        return compareTo;
                }
                else
                {
                    // A present number outranks an absent one, so "1.0-rc.1" is greater than
                    // "1.0-rc".
                    if (left.HasValue)
                        return 1;
                    if (right.HasValue)
                        return -1;
                }
            }
            //if we've made it this far we're equal
            return 0;
        }

        /// <summary>
        /// Tells if this object is equal to
        /// other object.
        /// </summary>
        /// <param name="other">Another object to test.</param>
        /// <returns>True if objects are equal, false otherwise.</returns>
        public bool Equals(CarthageVersion other) => !(other is null) && CompareTo(other) == 0;
        /// <summary>
        /// Tries to parse a Carthage version from a string.
        /// </summary>
        /// <param name="input">Carthage version descriptor.</param>
        /// <param name="version">Parsed version result.</param>
        /// <returns>True if <paramref name="input"/> is a valid Carthage version. False otherwise.</returns>
        public static bool TryParse(string input, out CarthageVersion version)
        {
            // A null input makes IsMatch throw instead of returning false.
            if (!VersionMatcher.IsMatch(input))
            {
                version = null;
                return false;
            }
            // The input is matched a second time inside the constructor; both matches use the same
            // regex, so this does not throw.
            version = new CarthageVersion(input);
            return true;
        }
        
        /// <summary>
        /// This method returns a string in extended
        /// Semantic Version format.
        /// </summary>
        /// <returns>The extended Semantic Version.</returns>
        public override string ToString() {
            //we need to combine the pre-release major and minor versions
            var pr_mm = PreReleaseMinor != null ? $"{PreReleaseMajor}.{PreReleaseMinor}" : $"{PreReleaseMajor}";
            //concatenate it all together 
            var extended = $"{MainVersion}{PreReleaseModifier}{PreReleaseTag}{PreReleaseNumberSeparator}{pr_mm}";
            return extended;
        }

        /// <summary>
        /// Throws InvalidOperationException on input that does not match.
        /// </summary>
        public static CarthageVersion Parse(string input) => new CarthageVersion(input);
    }
}
