/*
 * Version constraint with no limit; it prints as an empty string and deconstructs to the Any kind
 * with an empty version reference.
 */
using System;
using Peldera.SourceResolver.Carthage.DTO.Enum;
using Peldera.SourceResolver.Carthage.Extensions;

namespace Peldera.SourceResolver.Carthage.DTO.VersionConstraint
{
    /// <summary>
    /// Version constraint for which there is no constraint at all - meaning, any version.
    /// </summary>
    public sealed class AnyVersion : IVersionConstraint
    {
        public PackageVersionConstraint Kind() => PackageVersionConstraint.Any;

        public void Deconstruct(out PackageVersionConstraint constraint, out string versionReference)
        {
            constraint = Kind();
            versionReference = String.Empty;
        }

        public override string ToString() => string.Empty;

        /// <summary>
        /// Returns 0 only for another AnyVersion and -1 for every other object, so it sorts ahead
        /// of all other kinds.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is AnyVersion)
                return 0;
            return -1;
        }
    }
}
