namespace Peldera.SourceResolver.Carthage.DTO.Enum
{
    /// <summary>
    /// Represents the type of origin for a given Carthage manifest.
    /// </summary>
    public enum ManifestOrigin
    {
        /// <summary>
        /// Where a manifest file's text was read from, as opposed to what it holds.
        /// </summary>
        FileSystem,
        Git,
        Github
    }
}
