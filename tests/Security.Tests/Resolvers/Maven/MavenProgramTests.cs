using Xunit;
using static Security.Tests.ProgramRunner;
using static Security.Tests.Resolvers.OfflineRun;

namespace Security.Tests.Resolvers.Maven;

/// <summary>
/// `offline -s DIR` on pom.xml projects, resolved by Debian's mvn (maven +
/// libmaven-dependency-plugin-java). Maven Central can't be reached: the scan folder's
/// .cxsca.configurations/settings.xml, which the resolver passes with -s, points the local
/// repository at a seeded folder and mirrors every remote repository to Debian's
/// /usr/share/maven-repo (where the dependency plugin lives). IsCloud=false picks the on-prem
/// command, which doesn't pin the plugin to 3.6.1 (Debian ships 3.5.0).
/// </summary>
public sealed class MavenProgramTests
{
    private const string Pom =
        "<project xmlns=\"http://maven.apache.org/POM/4.0.0\">\n  <modelVersion>4.0.0</modelVersion>\n" +
        "  <groupId>org.example</groupId><artifactId>app</artifactId><version>1.0</version>\n  <dependencies>\n" +
        "    <dependency><groupId>org.example.demo</groupId><artifactId>liba</artifactId><version>1.0.0</version></dependency>\n" +
        "    <dependency><groupId>org.example.demo</groupId><artifactId>libb</artifactId><version>1.1.0</version><scope>test</scope></dependency>\n" +
        "  </dependencies>\n</project>\n";

    [Fact]
    public void PomProjects_GiveTheTreeAndAMalformedPomFails()
    {
        var root = ProgramRunner.NewFolder();
        var project = Path.Combine(root, "project");
        var repository = Path.Combine(root, "m2");
        SeedMavenRepository(repository);
        Write(project, "pom.xml", Pom);
        Write(project, ".cxsca.configurations/settings.xml",
            $"<settings>\n  <localRepository>{repository}</localRepository>\n  <mirrors><mirror><id>debian</id><mirrorOf>*</mirrorOf>" +
            "<url>file:///usr/share/maven-repo</url></mirror></mirrors>\n</settings>\n");
        // The harmless mistake: a pom.xml that is not well-formed XML (an end tag that doesn't
        // match), which mvn reports as "Non-parseable POM".
        Write(project, "broken/pom.xml", "<project><modelVersion>4.0.0</modelVersion><dependencies></project>\n");

        var run = Offline(project, new Dictionary<string, string> { ["IsCloud"] = "false" });

        var manifest = run.Manifest("pom.xml");
        Assert.True(Status(manifest) == "FullResults", run.Output);
        Assert.Equal("Maven", (string)manifest["ResolvingModuleType"]!);
        var deps = Dependencies(manifest);
        Assert.Equal(new[] { "org.example.demo:liba@1.0.0", "org.example.demo:libb@1.1.0", "org.example.demo:libc@2.0.0" },
            deps.Keys.OrderBy(k => k));
        Assert.True((bool)deps["org.example.demo:liba@1.0.0"]["IsDirect"]!);
        Assert.False((bool)deps["org.example.demo:liba@1.0.0"]["IsDevelopment"]!);
        Assert.Equal(new[] { "org.example.demo:libc@2.0.0" }, Children(deps["org.example.demo:liba@1.0.0"]));
        Assert.False((bool)deps["org.example.demo:libc@2.0.0"]["IsDirect"]!);
        Assert.True((bool)deps["org.example.demo:libb@1.1.0"]["IsDirect"]!);
        Assert.True((bool)deps["org.example.demo:libb@1.1.0"]["IsDevelopment"]!);
        // The tree file mvn writes is removed afterwards.
        Assert.False(File.Exists(Path.Combine(project, "dependency_tree.txt")));

        var broken = run.Manifest(Path.Combine("broken", "pom.xml"));
        // The resolver's own status and module type are kept when it throws.
        Assert.Equal(("InvalidFile", "Maven"), (Status(broken), (string)broken["ResolvingModuleType"]!));
        Assert.Contains("Invalid POM file", (string)broken["Message"]!);
        Assert.Empty(Dependencies(broken));
    }
}
