/*
 * Feeds TextTreeDependencyResolver rows that carry a name, a depth and an ignore flag, and checks
 * the parent and child links of the old-form tree it builds through ResolverHost. A row becomes
 * the child of the nearest earlier kept row with a smaller depth. Rows at the shallowest kept
 * depth become direct dependencies, whether that depth is 1 (first test) or 0 (the others).
 */
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;
using Security.Tests.Resolvers.Shared;
using Xunit;

namespace Security.Tests.PackageManagersDomain;

/// <summary>
/// TextTreeDependencyResolver: rows printed top-down with an indentation depth become a tree.
/// </summary>
public sealed class TextTreeParserTests
{
    /// <summary>
    /// Supplies only what the parser reads, and each row becomes an Sbt dependency at version 1.0.
    /// </summary>
    private sealed class Row : ITextTreeRow
    {
        public string Name { get; init; }
        public bool ShouldBeIgnored { get; set; }
        public int Hierarchy { get; set; }

        public ResolvedDependencyV2 ToResolvedDependencyV2(bool isDirect) =>
            new(Guid.NewGuid(), Name, "1.0", isDirect, false, ResolvingModuleType.Sbt);
    }

    private static Row R(string name, int depth, bool ignored = false) =>
        new() { Name = name, Hierarchy = depth, ShouldBeIgnored = ignored };

    /// <summary>
    /// Keys the result by name, so names within one test must be unique.
    /// </summary>
    private static Dictionary<string, ResolvedDependencyV1> Parse(params Row[] rows) =>
        ResolverHost.OldTree(service => TextTreeDependencyResolver<Row>.ResolveTreeDependencies(rows, service))
            .Dependencies.ToDictionary(d => d.Id.Name);

    /// <summary>
    /// Sorted, so comparisons do not depend on the order children were added in.
    /// </summary>
    private static string[] Children(ResolvedDependencyV1 d) => d.Children.Select(c => c.Name).OrderBy(n => n).ToArray();

    [Fact]
    public void IndentedRows_BecomeParentChildLinks()
    {
        // a
        //   b
        //     c
        //   d
        // e
        var deps = Parse(R("a", 1), R("b", 2), R("c", 3), R("d", 2), R("e", 1));

        Assert.Equal(new[] { "a", "e" }, deps.Values.Where(d => d.IsDirect).Select(d => d.Id.Name).OrderBy(n => n));
        // d goes back to depth 2 after c at depth 3, so it attaches to a, not to b.
        Assert.Equal(new[] { "b", "d" }, Children(deps["a"]));
        Assert.Equal(new[] { "c" }, Children(deps["b"]));
        Assert.Empty(deps["e"].Children);
    }

    [Fact]
    public void IgnoredMiddleRow_HandsItsChildrenToItsParent()
    {
        // skip sits between a and c and is left out, so c links straight to a.
        var deps = Parse(R("a", 0), R("skip", 1, ignored: true), R("c", 2));

        Assert.False(deps.ContainsKey("skip"));
        Assert.Equal(new[] { "c" }, Children(deps["a"]));
    }

    [Fact]
    public void IgnoredDirectRow_MakesItsChildrenDirect()
    {
        // With the depth-0 root ignored, x and y at depth 1 are the shallowest kept rows and both
        // become direct.
        var deps = Parse(R("root", 0, ignored: true), R("x", 1), R("y", 1));

        Assert.Equal(new[] { "x", "y" }, deps.Keys.OrderBy(n => n));
        Assert.All(deps.Values, d => Assert.True(d.IsDirect));
    }
}
