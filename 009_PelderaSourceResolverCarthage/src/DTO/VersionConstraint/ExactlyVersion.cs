/*
 * Constraint pinning a single version reference; the constrained flag changes only how it prints,
 * not how it compares or deconstructs.
 */
using System;
using Peldera.SourceResolver.Carthage.DTO.Enum;
using Peldera.SourceResolver.Carthage.Extensions;

namespace Peldera.SourceResolver.Carthage.DTO.VersionConstraint
{
    /// <summary>
    /// Version constraint for which only a specific version is allowed.
    /// </summary>
    public sealed class ExactlyVersion : IVersionConstraint
    {
        private readonly string _versionReference;
        private readonly bool _constrained;
        /// <summary>
        /// constrained defaults to true. When false, ToString gives only the bare reference, e.g.
        /// "1.2.3" rather than the Exactly symbol, a space and "1.2.3".
        /// </summary>
        public ExactlyVersion(string version, bool constrained = true)
        {
            _versionReference = version;
            _constrained = constrained;
        }

        public void Deconstruct(out PackageVersionConstraint constraint, out string versionReference)
        {
            constraint = Kind();
            versionReference = _versionReference;
        }

        public PackageVersionConstraint Kind() => PackageVersionConstraint.Exactly;

        public override string ToString() => (_constrained ? $"{PackageVersionConstraint.Exactly.ToConstraintString()} " : "") + _versionReference;

        /// <summary>
        /// Non-constraints rank lower. Other kinds are ordered by enum position, so Exactly (3)
        /// falls after AtLeast (2) and before GitReference (4). Two ExactlyVersion values compare
        /// only their references, so a bare one and a prefixed one with the same reference compare
        /// equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is IVersionConstraint constraint))
                return 1;
            if (!(obj is ExactlyVersion version))
                return Kind().CompareTo(constraint.Kind());
            return string.Compare(_versionReference, version._versionReference, StringComparison.InvariantCulture);
        }
    }
}
