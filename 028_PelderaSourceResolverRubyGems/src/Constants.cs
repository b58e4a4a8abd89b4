/*
 * Holds the file names Bundler uses for a project's manifest and its lock file.
 */
namespace Peldera.SourceResolver.RubyGems;

public static class Constants
{
    public const string ManifestFileName = "Gemfile";
    public const string LockFileName = "Gemfile.lock";
}
