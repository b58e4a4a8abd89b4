/*
 * Checks how SbtTextTreeRow.Parse reads dependency .dot graphs and what tree its rows build. Dot
 * wraps the given edge lines in a graph that always holds the project node
 * org.example:app_2.13:1.0, and Resolve passes rows to TextTreeDependencyResolver and keys the old
 * tree by name@version. The cases cover duplicate edges and a self loop, an evicted edge, graphs
 * with no edges or no text, and how rows are compared and marked as development.
 */
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;
using Peldera.SourceResolver.Sbt.Models;
using Security.Tests.Resolvers.Shared;
using Xunit;

namespace Security.Tests.Resolvers.Sbt;

/// <summary>
/// The .dot graphs of `sbt dependencyDot` that the sbt resolver (017) turns into tree rows: the
/// project is the node no edge points to, its targets are the direct dependencies.
/// </summary>
public sealed class SbtDotParserTests
{
    /// <summary>
    /// Each edge is indented and ends with a newline; with no edges the graph holds only the
    /// project node.
    /// </summary>
    private static string Dot(params string[] edges) =>
        "digraph \"dependency-graph\" {\n    graph[rankdir=\"LR\"]\n    edge [\n        arrowtail=\"none\"\n    ]\n" +
        "    \"org.example:app_2.13:1.0\"[label=<org.example<BR/><B>app_2.13</B><BR/>1.0> style=\"\"]\n" +
        string.Concat(edges.Select(e => "    " + e + "\n")) + "}\n";

    private static Dictionary<string, ResolvedDependencyV1> Resolve(IEnumerable<SbtTextTreeRow> rows) =>
        ResolverHost.OldTree(service => TextTreeDependencyResolver<SbtTextTreeRow>.ResolveTreeDependencies(rows, service))
            .Dependencies.ToDictionary(d => $"{d.Id.Name}@{d.Id.Version}");

    [Fact]
    public void Edges_GiveDirectAndTransitiveRows()
    {
        // The edges include a repeated liba -> libc edge and a libc self loop; the expected rows
        // show that neither adds a row.
        var parsed = SbtTextTreeRow.Parse(Dot(
            "\"org.example:app_2.13:1.0\" -> \"org.demo:liba:1.0.0\"",
            "\"org.demo:liba:1.0.0\" -> \"org.demo:libc:2.0.0\"",
            "\"org.demo:liba:1.0.0\" -> \"org.demo:libc:2.0.0\"",
            "\"org.demo:libc:2.0.0\" -> \"org.demo:libc:2.0.0\"",
            "\"org.example:app_2.13:1.0\" -> \"org.demo:libb:1.1.0\""));

        // Rows follow edge order depth-first: liba at 0, its child libc at 1, then libb at 0. The
        // converted name is "group:artifact", so index 1 of the split is the artifact.
        Assert.Equal(new[] { (0, "liba"), (1, "libc"), (0, "libb") },
            parsed.Dependencies.Select(r => (r.Hierarchy, r.ToResolvedDependencyV2(false).Id.Name.Split(':')[1])));
        var deps = Resolve(parsed.Dependencies);
        Assert.Equal(new[] { "org.demo:liba@1.0.0", "org.demo:libb@1.1.0", "org.demo:libc@2.0.0" }, deps.Keys.OrderBy(k => k));
        Assert.True(deps["org.demo:liba@1.0.0"].IsDirect);
        // Just one child, despite the repeated edge.
        Assert.Equal("org.demo:libc", Assert.Single(deps["org.demo:liba@1.0.0"].Children).Name);
        Assert.False(deps["org.demo:libc@2.0.0"].IsDirect);
        Assert.All(deps.Values, d => Assert.Equal(ResolvingModuleType.Sbt, d.ResolvingModuleType));
    }

    [Fact]
    public void EvictedNode_GivesNoRowButKeepsItsChildren()
    {
        // The "Evicted By" label marks the second edge.
        var parsed = SbtTextTreeRow.Parse(Dot(
            "\"org.example:app_2.13:1.0\" -> \"org.demo:old:1.0\"",
            "\"org.demo:old:1.0\" -> \"org.demo:libc:2.0.0\" [label=\"Evicted By\" style=\"stroke-dasharray: 5, 5\"]"));

        // old gets no row, and libc moves up to depth 0 in its place.
        Assert.Equal(new[] { (0, "org.demo:libc") },
            parsed.Dependencies.Select(r => (r.Hierarchy, r.ToResolvedDependencyV2(true).Id.Name)));
    }

    [Fact]
    public void ProjectWithoutDependencies_GivesNoRows()
    {
        // The harmless mistake: a build.sbt that declares no dependencies gives a graph of one node.
        Assert.Empty(SbtTextTreeRow.Parse(Dot()).Dependencies);
        // Text with no graph at all also gives no rows and does not throw.
        Assert.Empty(SbtTextTreeRow.Parse(string.Empty).Dependencies);
    }

    [Fact]
    public void RowsMissingFromTheCompileGraph_AreMarkedDevelopmentByTheCaller()
    {
        var row = new SbtTextTreeRow("org.demo", "libb", "1.1.0", false, 0);
        // Compare ignores the fourth argument and the depth, since true and 3 still match false
        // and 0, but not the version.
        Assert.True(row.Compare(new SbtTextTreeRow("org.demo", "libb", "1.1.0", true, 3)));
        Assert.False(row.Compare(new SbtTextTreeRow("org.demo", "libb", "1.2.0", false, 0)));
        // Marking the row as a development dependency carries through to the converted dependency.
        row.SetAsDevDependency();
        Assert.True(row.ToResolvedDependencyV2(true).IsDevelopment);
    }
}
