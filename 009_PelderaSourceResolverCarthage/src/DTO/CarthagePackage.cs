using System;
using Peldera.SourceResolver.Carthage.Extensions;
using Peldera.SourceResolver.Carthage.DTO.Enum;
using Peldera.SourceResolver.Carthage.DTO.VersionConstraint;

namespace Peldera.SourceResolver.Carthage.DTO
{
    /// <summary>
    /// Represent a item in a Carthage manifest (e.g. Cartfile).
    /// </summary>
    public sealed class CarthagePackage : IComparable
    {
        /// <summary>
        /// Type of the repository this package refers to (e.g. `git`).
        /// </summary>
        public PackageRepositoryType RepositoryType { get; }
        /// <summary>
        /// URL of the manifest of this package.
        /// </summary>
        public string Url { get; }
        /// <summary>
        /// Version constraint associated with this package.
        /// </summary>
        public IVersionConstraint VersionConstraint { get; }
        /// <summary>
        /// Origin of the manifest for this package.
        /// </summary>
        public PackageOrigin Origin { get; }

        /// <summary>
        /// Creator for <see cref="CarthagePackage"/> record type.
        /// </summary>
        /// <param name="origin">Origin of the package (see: <see cref="PackageOrigin"/>).</param>
        /// <param name="repositoryType">Type of the repository (see: <see cref="PackageRepositoryType"/>).</param>
        /// <param name="url">URL to the manifest file.</param>
        /// <param name="versionConstraint">Version constraint associate to this package.</param>
        public CarthagePackage(PackageOrigin origin, PackageRepositoryType repositoryType, string url, IVersionConstraint versionConstraint)
        {
            // No argument is checked; ToString and CompareTo dereference VersionConstraint, so a
            // null constraint throws there.
            VersionConstraint = versionConstraint;
            RepositoryType = repositoryType;
            Url = url;
            Origin = origin;
        }

        /// <summary>
        /// Record deconstruction method.
        /// </summary>
        /// <param name="origin">Origin of the package.</param>
        /// <param name="repository">Type of the repository.</param>
        /// <param name="url">URL to the manifest file.</param>
        /// <param name="constraint">Version constraint of this package.</param>
        public void Deconstruct(out PackageOrigin origin, out PackageRepositoryType repository, out string url, out IVersionConstraint constraint)
        {
            constraint = VersionConstraint;
            repository = RepositoryType;
            url = Url;
            origin = Origin;
        }

        /// <summary>
        /// Renders as "&lt;type&gt; &lt;url&gt;" plus " &lt;constraint&gt;" only when the
        /// constraint text is non-empty, so AnyVersion yields just "git url" without a trailing
        /// space.
        /// </summary>
        public override string ToString()
        {
            var constraintStr = string.IsNullOrEmpty(VersionConstraint.ToString()) ? "" : $" {VersionConstraint}";
            return $"{RepositoryType.ToTypeString()} {Url}{constraintStr}";
        }

        /// <summary>
        /// Any non-package argument, including null, sorts as -1. Fields are compared in order
        /// origin, repository type, URL, constraint, each comparing the argument to this instance,
        /// which reverses the usual ascending order.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is CarthagePackage package))
                return -1;
            // Uses the enum declaration order, e.g. Private before Regular before Resolved.
            var origin = package.Origin.CompareTo(Origin);
            if (origin != 0)
                return origin;
            var repositoryType = package.RepositoryType.CompareTo(RepositoryType);
            if (repositoryType != 0)
                return repositoryType;
            var url = string.Compare(package.Url, Url, StringComparison.InvariantCulture);
            if (url != 0)
                return url;
            // Delegates to the constraint's own CompareTo, which first orders different kinds by
            // their enum value.
            return package.VersionConstraint.CompareTo(VersionConstraint);
        }
    }
}
