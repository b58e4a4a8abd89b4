/*
 * Lists the exact lock-file lines the parser compares against to switch sections. The specs marker
 * keeps its two leading spaces because lines are compared untrimmed.
 */
namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser;

public static class Constants
{
    public const string BundledString = "BUNDLED WITH";
    public const string DependenciesString = "DEPENDENCIES";
    public const string PlatformsString = "PLATFORMS";
    public const string RubyString = "RUBY VERSION";
    public const string GitString = "GIT";
    public const string GemString = "GEM";
    public const string PathString = "PATH";
    public const string PluginString = "PLUGIN SOURCE";
    public const string SpecsString = "  specs:";
}
