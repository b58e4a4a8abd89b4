using Xunit;
using static Security.Tests.ProgramRunner;
using static Security.Tests.Resolvers.OfflineRun;

namespace Security.Tests.Resolvers.Sbt;

/// <summary>
/// `offline -s DIR` on build.sbt projects with the sbt stand-in (stubs/sbt) on PATH: it answers
/// `sbt --script-version` and `sbt "dependencyDot"` / `sbt "test:dependencyDot"` by writing the
/// .dot graphs from the declared dependencies and the Ivy repositories (the build's
/// Resolver.file and ~/.ivy2/local).
/// </summary>
public sealed class SbtProgramTests
{
    private static string SeedIvyRepository(string root)
    {
        var repository = Path.Combine(root, "ivy-repo");

        void Module(string name, string revision, string dependencies)
        {
            var folder = Path.Combine(repository, "org.demo", name, revision);
            Write(folder, "ivys/ivy.xml",
                $"<ivy-module version=\"2.0\"><info organisation=\"org.demo\" module=\"{name}\" revision=\"{revision}\"/>" +
                $"<dependencies>{dependencies}</dependencies></ivy-module>\n");
            WriteJar(Path.Combine(folder, "jars", $"{name}.jar"));
        }

        Module("liba", "1.0.0", "<dependency org=\"org.demo\" name=\"libc\" rev=\"2.0.0\" conf=\"compile->default\"/>");
        Module("libb", "1.1.0", "");
        Module("libc", "2.0.0", "");
        return repository;
    }

    private static string BuildSbt(string repository, string dependencies) =>
        "organization := \"org.example\"\nname := \"app\"\nversion := \"1.0\"\nscalaVersion := \"2.13.12\"\n" +
        $"resolvers += Resolver.file(\"seed\", file(\"{repository}\"))(Resolver.ivyStylePatterns)\n" + dependencies;

    [Fact]
    public void SbtProjects_GiveTheTreeAndAnEmptyBuildGivesNone()
    {
        var root = ProgramRunner.NewFolder();
        var repository = SeedIvyRepository(root);
        var project = Path.Combine(root, "project");
        Write(project, "build.sbt", BuildSbt(repository,
            "libraryDependencies += \"org.demo\" % \"liba\" % \"1.0.0\"\nlibraryDependencies += \"org.demo\" % \"libb\" % \"1.1.0\" % Test\n"));
        // The harmless mistake: a build.sbt that declares no dependencies.
        Write(project, "empty/build.sbt", BuildSbt(repository, string.Empty));

        var run = Offline(project, new Dictionary<string, string>
        {
            ["PATH"] = PathWithStubFirst("sbt")
        });

        var manifest = run.Manifest("build.sbt");
        Assert.True(Status(manifest) == "FullResults", run.Output);
        Assert.Equal("Sbt", (string)manifest["ResolvingModuleType"]!);
        var deps = Dependencies(manifest);
        Assert.Equal(new[] { "org.demo:liba@1.0.0", "org.demo:libb@1.1.0", "org.demo:libc@2.0.0" }, deps.Keys.OrderBy(k => k));
        Assert.True((bool)deps["org.demo:liba@1.0.0"]["IsDirect"]!);
        Assert.False((bool)deps["org.demo:liba@1.0.0"]["IsDevelopment"]!);
        Assert.Equal(new[] { "org.demo:libc@2.0.0" }, Children(deps["org.demo:liba@1.0.0"]));
        Assert.False((bool)deps["org.demo:libc@2.0.0"]["IsDirect"]!);
        // Only in the test graph: a development dependency.
        Assert.True((bool)deps["org.demo:libb@1.1.0"]["IsDevelopment"]!);
        // The plugin line and .sbtopts the resolver adds are taken away again.
        Assert.False(File.Exists(Path.Combine(project, "project", "plugins.sbt")) &&
                     File.ReadAllText(Path.Combine(project, "project", "plugins.sbt")).Contains("sbt-dependency-graph"));

        var empty = run.Manifest(Path.Combine("empty", "build.sbt"));
        Assert.Equal("FullResults", Status(empty));
        Assert.Empty(Dependencies(empty));
    }

    [Fact]
    public void MissingModule_IsStubbedInTheLocalIvyRepositoryAndTheRerunIsPartial()
    {
        // The resolver writes its stub module (Resources/ivy.xml + Resources/jar-file.jar) under
        // the user's ~/.ivy2/local, which already holds another module of the same organisation.
        var home = ProgramRunner.NewFolder();
        var organisation = "org.missing" + Guid.NewGuid().ToString("N")[..8];
        var kept = Path.Combine(home, ".ivy2", "local", organisation, "kept", "1.0");
        Write(kept, "ivys/ivy.xml", "<ivy-module version=\"2.0\"/>\n");
        var root = ProgramRunner.NewFolder();
        var repository = SeedIvyRepository(root);
        var project = Path.Combine(root, "project");
        Write(project, "build.sbt", BuildSbt(repository,
            "libraryDependencies += \"org.demo\" % \"liba\" % \"1.0.0\"\n" +
            $"libraryDependencies += \"{organisation}\" % \"gone\" % \"3.0\"\n"));

        var run = Offline(project, new Dictionary<string, string>
        {
            ["PATH"] = PathWithStubFirst("sbt"),
            ["HOME"] = home
        });

        var manifest = run.Manifest("build.sbt");
        Assert.True(Status(manifest) == "PartialResults", run.Output);
        var deps = Dependencies(manifest);
        Assert.Equal(new[] { "org.demo:liba@1.0.0", "org.demo:libc@2.0.0", $"{organisation}:gone@3.0" }, deps.Keys.OrderBy(k => k, StringComparer.Ordinal));
        Assert.True((bool)deps[$"{organisation}:gone@3.0"]["IsDirect"]!);
        Assert.Equal(new[] { "org.demo:libc@2.0.0" }, Children(deps["org.demo:liba@1.0.0"]));
        // The stub module is removed afterwards; the user's own module stays.
        Assert.False(Directory.Exists(Path.Combine(home, ".ivy2", "local", organisation, "gone")));
        Assert.True(File.Exists(Path.Combine(kept, "ivys", "ivy.xml")));
    }
}
