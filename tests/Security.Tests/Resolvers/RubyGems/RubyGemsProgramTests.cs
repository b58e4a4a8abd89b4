using Xunit;
using static Security.Tests.ProgramRunner;
using static Security.Tests.Resolvers.OfflineRun;

namespace Security.Tests.Resolvers.RubyGems;

/// <summary>
/// Gemfiles resolved by the program (028): one from its Gemfile.lock, one through "bundler lock"
/// with local path gems (Debian's ruby and ruby-bundler, no network), one with a malformed lock.
/// </summary>
public sealed class RubyGemsProgramTests
{
    private static void Gem(string folder, string name, string version, string dependency = "") =>
        Write(folder, $"gems/{name}/{name}.gemspec", $$"""
            Gem::Specification.new do |s|
              s.name = "{{name}}"
              s.version = "{{version}}"
              s.summary = "{{name}}"
              s.authors = ["test"]
              s.files = []
              {{dependency}}
            end
            """);

    [Fact]
    public void OfflineResolvesLockedUnlockedAndMalformedGemfiles()
    {
        var folder = ProgramRunner.NewFolder();
        Write(folder, "locked/Gemfile", "source \"https://rubygems.org\"\ngem \"rack-test\"\n");
        Write(folder, "locked/Gemfile.lock", """
            GEM
              remote: https://rubygems.org/
              specs:
                rack (2.2.8)
                rack-test (2.1.0)
                  rack (>= 1.3)

            PLATFORMS
              ruby

            DEPENDENCIES
              rack-test

            BUNDLED WITH
               2.3.15
            """);

        Gem(Path.Combine(folder, "unlocked"), "alpha", "1.0.0", "s.add_dependency \"beta\", \">= 1.0\"");
        Gem(Path.Combine(folder, "unlocked"), "beta", "1.2.0");
        Gem(Path.Combine(folder, "unlocked"), "gamma", "0.3.0");
        Write(folder, "unlocked/Gemfile", """
            gem "alpha", path: "gems/alpha"
            gem "beta", path: "gems/beta"
            group :test do
              gem "gamma", path: "gems/gamma"
            end
            """);

        // A dependency line before any spec: the lock cannot be read.
        Write(folder, "broken/Gemfile", "gem \"rack\"\n");
        Write(folder, "broken/Gemfile.lock", "GEM\n  remote: https://rubygems.org/\n  specs:\n      orphan (1.0)\n    rack (2.2.8)\n\nDEPENDENCIES\n  rack\n");

        var (exitCode, output, results) = Offline(folder, DebianToolsEnvironment());

        Assert.True(exitCode == 0, output);
        Assert.Equal(new[] { "broken/Gemfile", "locked/Gemfile", "unlocked/Gemfile" }, results.Keys.OrderBy(k => k));
        Assert.All(results.Values, r => Assert.Equal("RubyGems", r.ModuleType));

        var locked = results["locked/Gemfile"];
        Assert.Equal("FullResults", locked.Status);
        Assert.Equal(new[] { "rack 2.2.8 []", "rack-test 2.1.0 direct [rack]" }, locked.All());

        var unlocked = results["unlocked/Gemfile"];
        Assert.Equal("FullResults", unlocked.Status);
        // beta is both a direct gem and alpha's dependency: each path is its own node.
        Assert.Equal(new[] { "alpha 1.0.0 direct [beta]", "beta 1.2.0 []", "beta 1.2.0 direct []", "gamma 0.3.0 direct []" }, unlocked.All());
        // The lock was written to a temporary file next to the Gemfile and removed.
        Assert.Equal(new[] { "Gemfile", "gems" }, Directory.GetFileSystemEntries(Path.Combine(folder, "unlocked")).Select(Path.GetFileName).OrderBy(n => n));

        var broken = results["broken/Gemfile"];
        Assert.Equal("FailedToResolve", broken.Status);
        Assert.Contains("Failed to process file", broken.Message);
        Assert.Empty(broken.Dependencies);
    }
}
