/*
 * File and folder names for Unity package files. The options analyzer compares the manifest, lock
 * and package.json names exactly against the file-name part of each path.
 */
namespace Peldera.SourceResolver.Unity;

public static class Constants
{
    public const string ManifestFileName = "manifest.json";
    public const string LockFileName = "packages-lock.json";
    public const string PackagesFolder = "packages";
    public const string TransitiveManifestFileName = "package.json";
}
