using System.Collections.Generic;
using System.Linq;
using Peldera.SourceResolver.Carthage.DTO.Enum;

namespace Peldera.SourceResolver.Carthage.DTO
{
    /// <summary>
    /// Defines a <see cref="List{T}"/> of <see cref="CarthagePackage"/> as <see cref="CarthageManifest"/>.
    /// </summary>
    public class CarthageManifest : List<CarthagePackage>
    {
        /// <summary>
        /// Origin of the contained packages.
        /// </summary>
        public PackageOrigin Origin { get; }

        /// <summary>
        /// Default constructor for <see cref="CarthageManifest"/>.
        /// </summary>
        public CarthageManifest() : this(PackageOrigin.Regular)
        { }

        /// <summary>
        /// Manifest initializer using a set of packages.
        /// </summary>
        /// <param name="origin">Origin of the content of the package containing the manifest.</param>
        private CarthageManifest(PackageOrigin origin)
        {
            // Origin is fixed at construction; the list contents can still change afterwards
            // through the inherited List methods, so Origin describes the packages supplied at
            // creation, not whatever is added later.
            Origin = origin;
        }

        /// <summary>
        /// Creates a manifest based on specific enumerable set of <see cref="CarthagePackage"/>.
        /// </summary>
        /// <param name="origin">Origin of the parent package.</param>
        /// <param name="elems">Packages composing this manifest.</param>
        protected CarthageManifest(PackageOrigin origin, IEnumerable<CarthagePackage> elems) : this(origin)
        {
            // Null packages are dropped here, so a manifest never holds a null entry from this
            // path; an empty or all-null sequence yields an empty manifest.
            AddRange(elems.Where(package => package != null));
        }
    }
}
