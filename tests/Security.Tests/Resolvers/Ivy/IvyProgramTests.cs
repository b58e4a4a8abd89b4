using Xunit;
using static Security.Tests.ProgramRunner;
using static Security.Tests.Resolvers.OfflineRun;

namespace Security.Tests.Resolvers.Ivy;

/// <summary>
/// `offline -s DIR` on an ivy.xml + build.xml project, resolved by Debian's ant and ivy: the resolver
/// injects its report target into build.xml, runs ant, reads the reports and gives build.xml back.
/// The ivysettings.xml beside the project (Ivy's default settings file) names a seeded repository;
/// `--ivy-parameters=-lib /usr/share/java/ivy.jar` puts Ivy's antlib on ant's class path.
/// </summary>
public sealed class IvyProgramTests
{
    private const string BuildXml =
        "<project name=\"app\" default=\"compile\" xmlns:ivy=\"antlib:org.apache.ivy.ant\">\n" +
        "  <target name=\"compile\"><echo message=\"compile\"/></target>\n</project>\n";

    private static string SeedProject()
    {
        var root = ProgramRunner.NewFolder();
        var repository = Path.Combine(root, "ivy-repo");

        void Module(string name, string revision, string dependencies)
        {
            var folder = Path.Combine(repository, "org.demo", name, revision);
            Write(folder, $"ivy-{revision}.xml",
                $"<ivy-module version=\"2.0\"><info organisation=\"org.demo\" module=\"{name}\" revision=\"{revision}\"/>" +
                $"<publications><artifact name=\"{name}\" type=\"jar\" ext=\"jar\"/></publications><dependencies>{dependencies}</dependencies></ivy-module>\n");
            WriteJar(Path.Combine(folder, $"{name}-{revision}.jar"));
        }

        Module("liba", "1.0.0", "<dependency org=\"org.demo\" name=\"libc\" rev=\"2.0.0\"/>");
        Module("libb", "1.1.0", "");
        Module("libc", "2.0.0", "");

        var project = Path.Combine(root, "project");
        Write(project, "build.xml", BuildXml);
        Write(project, "ivy.xml",
            "<ivy-module version=\"2.0\">\n  <info organisation=\"org.example\" module=\"app\"/>\n" +
            "  <configurations>\n    <conf name=\"compile\"/>\n    <conf name=\"test\" extends=\"compile\"/>\n  </configurations>\n" +
            "  <dependencies>\n    <dependency org=\"org.demo\" name=\"liba\" rev=\"1.0.0\" conf=\"compile->default\"/>\n" +
            "    <dependency org=\"org.demo\" name=\"libb\" rev=\"1.1.0\" conf=\"test->default\"/>\n  </dependencies>\n</ivy-module>\n");
        Write(project, "ivysettings.xml",
            $"<ivysettings>\n  <settings defaultResolver=\"seed\"/>\n  <caches defaultCacheDir=\"{root}/ivy-cache\"/>\n" +
            $"  <resolvers>\n    <filesystem name=\"seed\">\n      <ivy pattern=\"{repository}/[organisation]/[module]/[revision]/ivy-[revision].xml\"/>\n" +
            $"      <artifact pattern=\"{repository}/[organisation]/[module]/[revision]/[artifact]-[revision].[ext]\"/>\n" +
            "    </filesystem>\n  </resolvers>\n</ivysettings>\n");
        return project;
    }

    private static void AssertTree(OfflineRun run, string project)
    {
        var manifest = run.Manifest("ivy.xml");
        Assert.True(Status(manifest) == "FullResults", run.Output);
        Assert.Equal("Ivy", (string)manifest["ResolvingModuleType"]!);
        var deps = Dependencies(manifest);
        Assert.Equal(new[] { "org.demo:liba@1.0.0", "org.demo:libb@1.1.0", "org.demo:libc@2.0.0" }, deps.Keys.OrderBy(k => k));
        Assert.True((bool)deps["org.demo:liba@1.0.0"]["IsDirect"]!);
        Assert.True((bool)deps["org.demo:libb@1.1.0"]["IsDirect"]!);
        Assert.Equal(new[] { "org.demo:libc@2.0.0" }, Children(deps["org.demo:liba@1.0.0"]));
        Assert.False((bool)deps["org.demo:libc@2.0.0"]["IsDirect"]!);
        // Ivy reports carry no development flag.
        Assert.All(deps.Values, d => Assert.False((bool)d["IsDevelopment"]!));

        // build.xml is listed on its own (it drives the ivy.xml) and given back unchanged.
        Assert.Equal("FullResults", Status(run.Manifest("build.xml")));
        Assert.Equal(BuildXml, File.ReadAllText(Path.Combine(project, "build.xml")));
    }

    [Fact]
    public void IvyProject_GivesTheTreeFromTheReports()
    {
        var project = SeedProject();
        AssertTree(Offline(project, new Dictionary<string, string>(), "--ivy-parameters=-lib /usr/share/java/ivy.jar"), project);
    }

    [Fact]
    public void OnlyOneReportSetting_IsRefusedAsAFlagAndIgnoredFromTheConfigurationFile()
    {
        // The harmless mistake: a report target without a report files folder. Both are needed
        // for the user's own target; the command line refuses a lone flag...
        var project = SeedProject();
        var refused = ProgramRunner.Run("offline", "-s", project, "-r", Path.Combine(ProgramRunner.NewFolder(), "r.json"),
            "-n", "demo", "--ivy-report-target", "myReports");
        Assert.Equal(5, refused.ExitCode);
        Assert.Contains("\"IvyReportFilesDir\" is not configured", refused.Output);

        // ...and the resolver, given it from the configuration file, keeps to its injected target.
        var config = Path.Combine(ProgramRunner.NewFolder(), "Configuration.yml");
        File.WriteAllText(config, "IvyReportTarget: myReports\n");
        AssertTree(Offline(project, new Dictionary<string, string>(), "-c", config, "--ivy-parameters=-lib /usr/share/java/ivy.jar"), project);
    }

    [Fact]
    public void BothReportFlags_RunTheUsersOwnTarget()
    {
        var project = SeedProject();
        var buildXml = BuildXml.Replace("</project>",
            "  <target name=\"myReports\"><ivy:resolve/><ivy:report todir=\"${basedir}/my-reports\" graph=\"false\" xsl=\"false\" xml=\"true\"/></target>\n</project>");
        File.WriteAllText(Path.Combine(project, "build.xml"), buildXml);

        var run = Offline(project, new Dictionary<string, string>(), "--ivy-parameters=-lib /usr/share/java/ivy.jar",
            "--ivy-report-target", "myReports", "--ivy-report-files-dir", "my-reports");

        var manifest = run.Manifest("ivy.xml");
        Assert.True(Status(manifest) == "FullResults", run.Output);
        Assert.Equal(new[] { "org.demo:liba@1.0.0", "org.demo:libb@1.1.0", "org.demo:libc@2.0.0" }, Dependencies(manifest).Keys.OrderBy(k => k));
        // No target was injected this time.
        Assert.Equal(buildXml, File.ReadAllText(Path.Combine(project, "build.xml")));
        Assert.False(Directory.Exists(Path.Combine(project, "ivyReports")));
    }
}
