namespace Peldera.SourceResolver.Carthage.DTO.Enum
{
    /// <summary>
    /// Represent type of repository for a given package specified in a Carthage manifest.
    /// </summary>
    public enum PackageRepositoryType
    {
        /// <summary>
        /// The declaration order decides how CarthagePackage.CompareTo sorts repository types.
        /// </summary>
        Unknown,
        Git,
        Binary,
        Github
    }
}
