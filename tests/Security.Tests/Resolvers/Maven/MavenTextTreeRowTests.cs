/*
 * Feeds a fixed `mvn dependency:tree` text output through MavenTextTreeRow.Parse and then
 * TextTreeDependencyResolver, inside ResolverHost.OldTree, and checks the resulting old-style
 * tree. Parse also takes a map of potentially private packages, and matching rows are marked.
 * Malformed input is checked against Parse alone, without the resolver.
 */
using Peldera.SourceResolver.Maven.Models;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;
using Security.Tests.Resolvers.Shared;
using Xunit;

namespace Security.Tests.Resolvers.Maven;

/// <summary>
/// The rows of `mvn dependency:tree -DoutputType=text` that the Maven resolver (003) turns into a tree.
/// </summary>
public sealed class MavenTextTreeRowTests
{
    /// <summary>
    /// The first line is the project. Each row opens with "+- " or "\- ", each "|  " of indent
    /// makes the row a child of the row above, and the last field is the scope. The final line ends
    /// in \r\n, so a trailing carriage return has to be tolerated for libb to parse.
    /// </summary>
    private const string Tree =
        "org.example:app:jar:1.0\n" +
        "+- org.example.demo:liba:jar:1.0.0:compile\n" +
        "|  \\- org.example.demo:libc:jar:2.0.0:runtime\n" +
        "\\- org.example.demo:libb:jar:1.1.0:test\r\n";

    /// <summary>
    /// Results are keyed by groupId:artifactId alone, so each artifact must appear only once in the
    /// tree. The potentialPrivate map goes from that same name to a version.
    /// </summary>
    private static Dictionary<string, ResolvedDependencyV1> Resolve(string tree, Dictionary<string, string> potentialPrivate) =>
        ResolverHost.OldTree(service =>
                TextTreeDependencyResolver<MavenTextTreeRow>.ResolveTreeDependencies(MavenTextTreeRow.Parse(potentialPrivate, tree), service))
            .Dependencies.ToDictionary(d => d.Id.Name);

    [Fact]
    public void TreeRows_GiveDirectTransitiveAndTestScopedDependencies()
    {
        var deps = Resolve(Tree, new Dictionary<string, string>());

        Assert.Equal(new[] { "org.example.demo:liba", "org.example.demo:libb", "org.example.demo:libc" }, deps.Keys.OrderBy(k => k));
        var liba = deps["org.example.demo:liba"];
        Assert.True(liba.IsDirect);
        Assert.False(liba.IsDevelopment);
        Assert.Equal("1.0.0", liba.Id.Version);
        Assert.Equal(("org.example.demo", "liba"), (liba.AdditionalData.GroupId, liba.AdditionalData.ArtifactId));
        Assert.Equal("org.example.demo:libc", Assert.Single(liba.Children).Name);
        Assert.False(deps["org.example.demo:libc"].IsDirect);
        Assert.Equal("2.0.0", deps["org.example.demo:libc"].Id.Version);
        // Only the "test" scope marks a development dependency.
        Assert.True(deps["org.example.demo:libb"].IsDirect);
        Assert.True(deps["org.example.demo:libb"].IsDevelopment);
        Assert.False(deps["org.example.demo:libc"].IsDevelopment);
        Assert.All(deps.Values, d => Assert.Equal(ResolvingModuleType.Maven, d.ResolvingModuleType));
    }

    [Fact]
    public void PotentialPrivatePackages_MarkRowsByNameAndVersion()
    {
        // An empty version matches every version; otherwise the version must match.
        var deps = Resolve(Tree, new Dictionary<string, string>
        {
            ["org.example.demo:libc"] = string.Empty,
            ["org.example.demo:libb"] = "9.9.9"
        });

        // libb is listed at 9.9.9 but the tree has 1.1.0, so it stays unmarked; liba is not listed
        // at all.
        Assert.True(deps["org.example.demo:libc"].PotentialPrivate);
        Assert.False(deps["org.example.demo:libb"].PotentialPrivate);
        Assert.False(deps["org.example.demo:liba"].PotentialPrivate);
    }

    [Fact]
    public void LineWithoutTreePrefix_IsRejected()
    {
        // The second line has no tree prefix, so Parse throws. Only the message text is checked,
        // not the exception type.
        var error = Assert.ThrowsAny<Exception>(() =>
            MavenTextTreeRow.Parse(new Dictionary<string, string>(), "org.example:app:jar:1.0\n[WARNING] not a tree line\n"));
        Assert.Contains("Failed to parse maven raw dependency line", error.Message);

        // The first line (the project itself) is never parsed.
        Assert.Empty(MavenTextTreeRow.Parse(new Dictionary<string, string>(), "org.example:app:jar:1.0\n"));
    }
}
