/*
 * Checks how the program attaches a SAST server's result to its dependency scan, online and
 * offline, using the fixture's SAST and cloud services. Online runs sign in to the SAST server
 * through the cx options, and after each run the test reads the project's exploitable path setting
 * back from the cloud. The offline test reads the SAST result file the program writes.
 */
using Newtonsoft.Json.Linq;
using Xunit;
using static Security.Tests.Online.OnlineFixture;

namespace Security.Tests.Online;

/// <summary>SAST correlation through the program, against the SAST and cloud stand-ins (A8, B8).</summary>
public sealed class SastTests(OnlineFixture cloud) : IClassFixture<OnlineFixture>
{
    [Fact]
    public void OnlineZipsTheSastResultAndTurnsExploitablePathOn_OffWithoutSastOrWithAFailedSignIn()
    {
        var folder = Unity("com.unity.c@3.0.0");
        // Builds the online arguments around a chosen SAST password, so runs differ only in
        // whether the SAST sign-in succeeds.
        string[] withSast(string password) => [.. Alice, "-s", folder, "-n", "sast", "--report-type", "None",
            "--cxserver", cloud.Sast.Url, "--cxuser", "alice", "--cxpassword", password, "--cxprojectid", "101"];
        var run = cloud.Run(withSast("pw"));
        Assert.True(run.ExitCode == 0, run.Output);
        // A positive stored size shows the SAST result reached the scan's files.
        Assert.True((int)cloud.Get($"/api/scans/{ScanId(run.Output)}")["files"]![".dormevia-sast-results.json"] > 0);
        var settings = $"/settings/projects/{cloud.Project("sast")["id"]}";
        Assert.True((bool)cloud.Get(settings)["enableExploitablePath"]);

        // A refused sign-in: the scan goes on without SAST.
        var wrongPassword = cloud.Run(withSast("wrong"));
        Assert.True(wrongPassword.ExitCode == 0, wrongPassword.Output);
        Assert.False((bool)cloud.Get(settings)["enableExploitablePath"]);

        // Turning the setting on again first shows that the next run, which has no SAST options at
        // all, is what turns it off.
        Assert.Equal(0, cloud.Run(withSast("pw")).ExitCode);
        Assert.Equal(0, cloud.Run([.. Alice, "-s", folder, "-n", "sast", "--report-type", "None"]).ExitCode);
        Assert.False((bool)cloud.Get(settings)["enableExploitablePath"]);
    }

    [Fact]
    public void OfflineWritesTheSastResult_WithoutItsPathExitsFive()
    {
        var output = ProgramRunner.NewFolder();
        // Both offline runs share these arguments; the second leaves out --sast-result-path.
        string[] offline = ["offline", "-s", Unity("com.unity.c@3.0.0"), "-n", "sast", "-r", Path.Combine(output, "r.json"), "--logs-path", output,
            "--cxserver", cloud.Sast.Url, "--cxuser", "alice", "--cxpassword", "pw", "--cxprojectname", "app"];
        var run = ProgramRunner.Run([.. offline, "--sast-result-path", Path.Combine(output, "sast.json")]);
        Assert.True(run.ExitCode == 0, run.Output);
        Assert.Equal("SQL_Injection", (string)JObject.Parse(File.ReadAllText(Path.Combine(output, "sast.json")))["results"]![0]!["query"]);
        // SAST options without a result path are refused as a bad argument.
        Assert.Equal(5, ProgramRunner.Run(offline).ExitCode);
    }
}
