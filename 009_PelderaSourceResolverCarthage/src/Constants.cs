/*
 * File names of the Carthage manifests: the main list, its private variant and the resolved list.
 */
namespace Peldera.SourceResolver.Carthage
{
    /// <summary>
    /// Static constants.
    /// </summary>
    public static class Constants
    {
        public const string ManifestFileName = "Cartfile";
        public const string PrivateManifestFileName = "Cartfile.private";
        public const string ResolvedManifestFileName = "Cartfile.resolved";
    }
}
