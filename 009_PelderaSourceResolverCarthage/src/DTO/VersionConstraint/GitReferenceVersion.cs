using System;
using Peldera.SourceResolver.Carthage.DTO.Enum;
using Peldera.SourceResolver.Carthage.Extensions;

namespace Peldera.SourceResolver.Carthage.DTO.VersionConstraint
{
    /// <see
    ///     href="https://github.com/Carthage/Carthage/blob/master/Documentation/Artifacts.md#version-constraints">here</see>
    /// <summary>
    /// Version constraint which is based on a (valid) Git reference prefixed by the text "git-".
    /// </summary>
    public sealed class GitReferenceVersion : IVersionConstraint
    {
        /// <summary>
        /// Holds the reference text as given; any prefix it carries is not stripped here.
        /// </summary>
        private readonly string _versionReference;
        public GitReferenceVersion(string version)
        {
            _versionReference = version;
        }
        
        public void Deconstruct(out PackageVersionConstraint constraint, out string versionReference)
        {
            constraint = Kind();
            versionReference = _versionReference;
        }

        public PackageVersionConstraint Kind() => PackageVersionConstraint.GitReference;
        /// <summary>
        /// Renders as the GitReference prefix, a space, and the stored reference.
        /// </summary>
        public override string ToString() => $"{PackageVersionConstraint.GitReference.ToConstraintString()} {_versionReference}";

        /// <summary>
        /// A non-constraint ranks lower. A different kind is ordered by this one's enum value against
        /// its own, and the same kind by culture-aware text comparison of the references.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is IVersionConstraint constraint))
                return 1;
            if (!(obj is GitReferenceVersion reference))
                return Kind().CompareTo(constraint.Kind());
            return string.Compare(_versionReference, reference._versionReference, StringComparison.InvariantCulture);
        }
    }
}
