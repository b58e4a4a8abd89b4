/*
 * Constraint holding a compatible-with version reference; ToString prints the CompatibleWith
 * constraint symbol, a space and the reference.
 */
using System;
using Peldera.SourceResolver.Carthage.DTO.Enum;
using Peldera.SourceResolver.Carthage.Extensions;

namespace Peldera.SourceResolver.Carthage.DTO.VersionConstraint
{
    /// <summary>
    /// Version constraint for which any version from minor on is allowed.
    /// </summary>
    public sealed class CompatibleWithVersion : IVersionConstraint
    {
        private readonly string _versionReference;
        
        /// <summary>
        /// The reference is stored unparsed, so any string is accepted here.
        /// </summary>
        public CompatibleWithVersion(string version)
        {
            _versionReference = version;
        }

        public void Deconstruct(out PackageVersionConstraint constraint, out string versionReference)
        {
            constraint = Kind();
            versionReference = _versionReference;
        }

        public PackageVersionConstraint Kind() => PackageVersionConstraint.CompatibleWith;
        public override string ToString() => $"{PackageVersionConstraint.CompatibleWith.ToConstraintString()} {_versionReference}";

        /// <summary>
        /// A non-constraint object ranks lower (returns 1). Other kinds are ordered by enum
        /// position, so CompatibleWith (1) sorts before AtLeast (2). The same kind compares
        /// reference strings culture-invariantly, as text rather than numbers, so "1.10" sorts
        /// before "1.9".
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is IVersionConstraint constraint))
                return 1;
            if (!(obj is CompatibleWithVersion version))
                return Kind().CompareTo(constraint.Kind());
            return string.Compare(_versionReference, version._versionReference, StringComparison.InvariantCulture);
        }
    }
}
