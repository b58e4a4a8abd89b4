using System;
using Peldera.SourceResolver.Carthage.DTO.Enum;

namespace Peldera.SourceResolver.Carthage.DTO.VersionConstraint
{
    /// <summary>
    /// Interface for a Carthage version constraint.
    /// </summary>
    public interface IVersionConstraint : IComparable
    {
        /// <summary>
        /// Record deconstruction method.
        /// </summary>
        /// <param name="constraint">Constraint symbol for this version constraint.</param>
        /// <param name="version">Version reference for this constraint.</param>
        void Deconstruct(out PackageVersionConstraint constraint, out string version);
        
        /// <summary>
        /// Returns the kind of version constraint associated with this instance wrapped in <see cref="PackageVersionConstraint"/>"/>.
        /// </summary>
        /// <returns>A value of <see cref="PackageVersionConstraint"/> for this instance</returns>
        PackageVersionConstraint Kind();
    }
}
