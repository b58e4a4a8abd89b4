/*
 * Exercises the Gemfile.lock parser and converter directly on lock text. Parse runs ProcessFile on
 * a fresh parser and hands the parser back so a test can read its Specs, Dependencies, Platforms
 * and Sources; Convert passes a parsed lock to the converter inside ResolverHost.OldTree and
 * returns the dependencies keyed by name, with the status through an out parameter. The cases
 * cover a lock with PATH, GIT and GEM sources, a stray line, a dependency line with no spec before
 * it, and empty or conflicted input.
 */
using Peldera.Logging.Logger;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser;
using Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.BundlerSource;
using Security.Tests.Resolvers.Shared;
using Xunit;

namespace Security.Tests.Resolvers.RubyGems;

/// <summary>
/// The Gemfile.lock parser (028) and its converter into the dependency tree; no tool is involved.
/// </summary>
public sealed class RubyGemsLockFileTests
{
    /// <summary>
    /// One spec from each source kind, with mylib requiring rack and rspec requiring rspec-core;
    /// the "!" entries in DEPENDENCIES are the gems from the PATH and GIT sources. Spec lines are
    /// indented four spaces, their own dependencies six.
    /// </summary>
    private const string LockFile = """
        PATH
          remote: vendor/mylib
          specs:
            mylib (0.1.0)
              rack (>= 2.0)

        GIT
          remote: https://example.invalid/git/tool.git
          revision: 0123abcd
          specs:
            tool (1.2.0)

        GEM
          remote: https://rubygems.org/
          specs:
            rack (2.2.8)
            rake (13.0.6)
            rspec (3.12.0)
              rspec-core (~> 3.12.0)
            rspec-core (3.12.2)

        PLATFORMS
          ruby
          x86_64-linux

        DEPENDENCIES
          mylib!
          rake (~> 13.0)
          rspec
          tool!

        BUNDLED WITH
           2.3.15
        """;

    private static RubyGemsLockFileParser Parse(string content)
    {
        var parser = new RubyGemsLockFileParser(LogManager.GetLogger(typeof(RubyGemsLockFileTests)));
        parser.ProcessFile(content, "Gemfile.lock");
        return parser;
    }

    /// <summary>
    /// Keys are bare gem names, so this only suits locks in which every spec name is unique, as in
    /// the ones used here.
    /// </summary>
    private static Dictionary<string, ResolvedDependencyV1> Convert(RubyGemsLockFileParser parser, out DependencyResolverStatus status)
    {
        var result = ResolverHost.OldTree(service =>
            new RubyGemsLockFileConverter(LogManager.GetLogger(typeof(RubyGemsLockFileTests))).FillDependencies(parser, service, false));
        status = result.DependencyResolverStatus;
        return result.Dependencies.ToDictionary(d => d.Id.Name);
    }

    [Fact]
    public void SourcesSpecsPlatformsAndDependenciesAreRead()
    {
        var parser = Parse(LockFile);

        // Specs come out ordered by name, not by section: tool, from the second section, is last.
        Assert.Equal(new[] { "mylib", "rack", "rake", "rspec", "rspec-core", "tool" }, parser.Specs.Select(s => s.Name));
        // Keys carry no "!" marker; they are sorted because their order is not what is being
        // checked.
        Assert.Equal(new[] { "mylib", "rake", "rspec", "tool" }, parser.Dependencies.Keys.OrderBy(k => k));
        // The PLATFORMS section lists ruby and x86_64-linux.
        Assert.Equal(2, parser.Platforms.Count);
        // Sources keep file order, PATH then GIT then GEM, and the git source takes its name from
        // its spec, tool.
        Assert.Collection(parser.Sources,
            s => Assert.IsType<BundlerSourcePath>(s),
            s => Assert.Equal("tool", Assert.IsType<BundlerSourceGit>(s).Name),
            s => Assert.IsType<BundlerSourceGem>(s));
        // Version.Version holds the bare number, without parentheses.
        Assert.Equal("2.2.8", parser.Specs.Single(s => s.Name == "rack").Version.Version);
        // mylib's indented "rack (>= 2.0)" line becomes its only dependency.
        Assert.Equal("rack", Assert.Single(parser.Specs.Single(s => s.Name == "mylib").Dependencies).Name);
        // A "!" dependency takes the source of its spec.
        Assert.IsType<BundlerSourcePath>(parser.Dependencies["mylib"].Source);
    }

    [Fact]
    public void ConverterBuildsDirectAndTransitiveDependencies()
    {
        var deps = Convert(Parse(LockFile), out var status);

        Assert.Equal(DependencyResolverStatus.FullResults, status);
        // The direct dependencies are exactly the DEPENDENCIES entries, "!" ones included.
        Assert.Equal(new[] { "mylib", "rake", "rspec", "tool" }, deps.Values.Where(d => d.IsDirect).Select(d => d.Id.Name).OrderBy(n => n));
        Assert.False(deps["rack"].IsDirect);
        // The version comes from the GEM spec, 2.2.8, not from mylib's constraint ">= 2.0".
        Assert.Equal("2.2.8", deps["rack"].Id.Version);
        Assert.Equal(new[] { "rack" }, deps["mylib"].Children.Select(c => c.Name));
        Assert.Equal(new[] { "rspec-core" }, deps["rspec"].Children.Select(c => c.Name));
        Assert.All(deps.Values, d => Assert.False(d.IsDevelopment));
    }

    [Fact]
    public void UnrecognisedLineIsSkipped()
    {
        // Three spaces is no indentation the lock file uses: the line is ignored.
        var parser = Parse(LockFile.Replace("    rake (13.0.6)\n", "    rake (13.0.6)\n   ?? not a spec line\n"));

        // Still six specs: the stray line adds nothing and does not stop the specs after it from
        // being read.
        Assert.Equal(6, parser.Specs.Count);
        // rake, the spec just before the stray line, still reaches the tree.
        Assert.Contains("rake", Convert(parser, out _).Keys);
    }

    [Fact]
    public void DependencyLineBeforeAnySpecMakesTheLockUnreadable()
    {
        // orphan is indented six spaces, the depth of a spec's dependency, yet no spec comes
        // before it in the section.
        const string malformed = """
            GEM
              remote: https://rubygems.org/
              specs:
                  orphan (1.0)
                rack (2.2.8)

            DEPENDENCIES
              rack
            """;

        // Assert.Throws matches the exact type, so this is a plain Exception rather than a
        // subclass.
        var error = Assert.Throws<Exception>(() => Parse(malformed));
        Assert.Equal("LockfileError: Lockfile is unreadable.", error.Message);
    }

    [Fact]
    public void EmptyOrConflictedLockGivesNoDependencies()
    {
        Assert.Empty(Parse("").Specs);
        // A conflict marker after a complete lock empties the whole result, not just the part
        // after it.
        Assert.Empty(Parse(LockFile + "\n<<<<<<< HEAD\n").Specs);

        // The converter turns an empty parse into an empty tree that still reports FullResults.
        var deps = Convert(Parse(""), out var status);
        Assert.Empty(deps);
        Assert.Equal(DependencyResolverStatus.FullResults, status);
    }
}
