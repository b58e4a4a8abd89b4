/*
 * Feeds fixed pipdeptree output to the pip parsers. The dependencies they add are turned into an
 * old-format tree through ResolverHost.OldTree and indexed by package name. It covers the indented
 * text tree, the dot graph (including an edge to an undeclared node) and the normalisation of
 * names read from requirement lines.
 */
using Peldera.Logging.Logger;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Pip.Parsers;
using Security.Tests.Resolvers.Shared;
using Xunit;

namespace Security.Tests.Resolvers.Pip;

/// <summary>
/// The pip (019) parsers: pipdeptree's text tree and dot graph, and the requirement-name parser.
/// </summary>
public sealed class PipParserTests
{
    /// <summary>
    /// Keying by name assumes each package appears once in the built tree; ToDictionary throws on a
    /// duplicate name.
    /// </summary>
    private static Dictionary<string, ResolvedDependencyV1> Build(Action<IDependencyResolutionService> fill) =>
        ResolverHost.OldTree(fill).Dependencies.ToDictionary(d => d.Id.Name);

    [Fact]
    public void TextTreeRowsGiveNamesVersionsAndDepth()
    {
        // Each level is indented by two spaces, so the expected depths are 0, 2 and 4 rather than
        // 0, 1 and 2.
        const string output = "alpha==1.0\n  - beta [required: >=2.0, installed: 2.0]\n    - delta [required: any, installed: 0.1]\ngamma==0.5\n";

        var rows = PipTreeRow.Parse(output);

        Assert.Equal(new[] { ("alpha", "1.0", 0), ("beta", "2.0", 2), ("delta", "0.1", 4), ("gamma", "0.5", 0) },
            rows.Select(r => (r.Name, r.Version, r.Hierarchy)));

        var deps = Build(service => new PipOutputParserProvider().ResolveTreeDependencies(
            new DependencyServiceResolutionResult<PipTreeRow> { Dependencies = rows }, service));
        // Only rows with depth 0 become direct dependencies. Children attach to the nearest
        // shallower row above them.
        Assert.Equal(new[] { "alpha", "gamma" }, deps.Values.Where(d => d.IsDirect).Select(d => d.Id.Name).OrderBy(n => n));
        Assert.Equal(new[] { "beta" }, deps["alpha"].Children.Select(c => c.Name));
        Assert.Equal(new[] { "delta" }, deps["beta"].Children.Select(c => c.Name));
    }

    [Fact]
    public void DotGraphGivesNodesAndEdges()
    {
        // As printed by "pipdeptree --graph-output dot".
        const string graph = "digraph {\n\tgamma [label=\"gamma\\n0.5\"]\n\tbeta [label=\"beta\\n2.0\"]\n\talpha [label=\"alpha\\n1.0\"]\n\talpha -> beta [label=\">=2.0\"]\n}\n";

        // The set names alpha as direct.
        var deps = Build(service => new PipOutputGraphParser(LogManager.GetLogger(typeof(PipParserTests)))
            .Parse(service, new HashSet<string> { "alpha" }, graph));

        Assert.Equal(new[] { "alpha", "beta", "gamma" }, deps.Keys.OrderBy(k => k));
        Assert.Equal("2.0", deps["beta"].Id.Version);
        Assert.True(deps["alpha"].IsDirect);
        // gamma is no edge target, so it counts as direct too; beta is only reached from alpha.
        Assert.True(deps["gamma"].IsDirect);
        Assert.False(deps["beta"].IsDirect);
        Assert.Equal(new[] { "beta" }, deps["alpha"].Children.Select(c => c.Name));
    }

    [Fact]
    public void EdgeToAnUnknownNodeIsOnlyLogged()
    {
        // The edge points to "missing", which is never declared as a node.
        const string graph = "digraph {\n\talpha [label=\"alpha\\n1.0\"]\n\talpha -> missing\n}\n";

        var deps = Build(service => new PipOutputGraphParser(LogManager.GetLogger(typeof(PipParserTests)))
            .Parse(service, new HashSet<string>(), graph));

        Assert.Equal(new[] { "alpha" }, deps.Keys);
        // The edge adds no child, and "missing" is not added as a package.
        Assert.Empty(deps["alpha"].Children);
    }

    [Fact]
    public void RequirementNamesAreLowercasedWithoutVersionsMarkersOrUrls()
    {
        // The empty line is filtered out below by length. The expected names show extras, version
        // specifiers, the URL after "@" and environment markers being dropped, with lowercasing
        // and "_" becoming "-".
        var names = new PipRequirementsParser().ParsePackagesNames(new[]
        {
            "Alpha==1.0",
            "",
            "sqlalchemy>2.0,<2.1",
            "requests[security]==2.32.0",
            "fastapi @ https://example.invalid/fastapi-0.92.0.zip ; python_version>=\"3\"",
            "typing_extensions~=4.0",
        }).Where(n => n.Length > 0);

        Assert.Equal(new[] { "alpha", "sqlalchemy", "requests", "fastapi", "typing-extensions" }, names);
    }
}
