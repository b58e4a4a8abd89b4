namespace Peldera.SourceResolver.Carthage.DTO.Enum
{
    /// <summary>
    /// Represents the type of content a manifest contains.
    /// </summary>
    public enum PackageOrigin
    {
        /// <summary>
        /// What the packages describe; the declaration order also decides how
        /// CarthagePackage.CompareTo sorts them.
        /// </summary>
        Unknown,
        Private,
        Regular,
        Resolved
    }
}
