/*
 * Holds the major and minor numbers parsed from npm version output.
 */
namespace Peldera.SourceResolver.Npm.Models
{
    public sealed class PackageVersion
    {
        public int Major { get; }
        public int Minor { get; }

        public PackageVersion(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }
    }
}
