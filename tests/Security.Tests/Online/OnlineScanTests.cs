/*
 * Runs the program's online scan and upload verbs against the class fixture's cloud service and
 * checks exit codes, console output and what the service stored. Each test starts the program
 * through cloud.Run, mostly with the Alice argument list. It then reads the stored project or scan
 * back with cloud.Project and cloud.Get, using ScanId to take the scan identifier from the printed
 * output. The xUnit class fixture is shared by every test in the class, so records are told apart
 * by project name, and the rescan in the first test relies on that test's own earlier run of
 * "one".
 */
using Newtonsoft.Json.Linq;
using Xunit;
using static Security.Tests.Online.OnlineFixture;

namespace Security.Tests.Online;

/// <summary>The online and upload verbs against the cloud stand-in (jobs A6, A7, A9).</summary>
public sealed class OnlineScanTests(OnlineFixture cloud) : IClassFixture<OnlineFixture>
{
    [Fact]
    public void ScansTwoProjectsAndRescans_WithTeamsTagsManifestsSummaryAndWarnings()
    {
        // The folder lists two packages, which matches the two direct dependencies the first scan
        // reports.
        var one = Unity("System.Data.SqlClient@4.8.0", "com.unity.c@3.0.0");
        // A wrong password exits with 3; the same folder and name are then reused for the real
        // first scan.
        Assert.Equal(3, cloud.Run("-u", "alice", "-p", "wrong", "-s", one, "-n", "one").ExitCode);

        // The project tags repeat the env key, env:dev and then env:prod, and the project ends up
        // with prod, so the last value for a key wins; owner carries no value.
        var first = cloud.Run([.. Alice, "-s", one, "-n", "one", "-t", "red,blue", "--project-tags", "env:dev,owner,env:prod", "--scan-tags", "k=v,env:prod,flag"]);
        Assert.True(first.ExitCode == 0, first.Output);
        Assert.Contains("Dependencies Found :\t\t\t2 (from which 2 are direct)", first.Output);
        Assert.Contains("Medium severity vulnerabilities:\t1", first.Output);
        var project = cloud.Project("one");
        // The report link joins the service URL, the id the service gave the project and the scan
        // id printed by this run.
        Assert.Contains($"Full report available at: {cloud.Cloud.Url}/#/projects/{project["id"]}/reports/{ScanId(first.Output)}/packages/all", first.Output);
        // The -t value is split on commas and the teams are stored in the order given.
        Assert.Equal(["red", "blue"], project["assignedTeams"]!.Values<string>());
        Assert.Equal("prod", (string)project["tags"]!["env"]);
        var scan = cloud.Get($"/api/scans/{ScanId(first.Output)}");
        // Tags in the colon form, without a value, or with a repeated key are kept.
        Assert.Equal(("v", "prod", ""), ((string)scan["tags"]!["k"], (string)scan["tags"]!["env"], (string)scan["tags"]!["flag"]));
        // Without --no-upload-manifest the manifest is stored under its path relative to the scan
        // folder.
        Assert.NotNull(scan["files"]!["Packages/manifest.json"]);

        // The rescan updates the tags, keeps the teams and, asked to, leaves the manifests out.
        var rescan = cloud.Run([.. Alice, "-s", one, "-n", "one", "--project-tags", "env:test", "--no-upload-manifest"]);
        Assert.True(rescan.ExitCode == 0, rescan.Output);
        // A rescan under the same name reuses the project, so its id does not change.
        Assert.Equal((string)project["id"], (string)cloud.Project("one")["id"]);
        Assert.Equal("test", (string)cloud.Project("one")["tags"]!["env"]);
        Assert.Equal(["red", "blue"], cloud.Project("one")["assignedTeams"]!.Values<string>());
        Assert.Null(cloud.Get($"/api/scans/{ScanId(rescan.Output)}")["files"]!["Packages/manifest.json"]);

        // A second project, with a manifest that does not resolve: the service's warning is printed.
        var two = Unity("com.unity.c@3.0.0");
        // A second manifest, cut off after its opening brace, sits under broken/Packages; it fails
        // to resolve while the top-level manifest still gives its one dependency.
        Directory.CreateDirectory(Path.Combine(two, "broken", "Packages"));
        File.WriteAllText(Path.Combine(two, "broken", "Packages", "manifest.json"), "{");
        var second = cloud.Run([.. Alice, "-s", two, "-n", "two"]);
        // The failed manifest only adds a warning, and the run still exits 0.
        Assert.True(second.ExitCode == 0, second.Output);
        Assert.Contains("Scan warning: FailedToResolve", second.Output);
        Assert.Contains("Dependencies Found :\t\t\t1 (from which 1 are direct)", second.Output);
        // A new name creates a separate project with its own id.
        Assert.NotEqual((string)project["id"], (string)cloud.Project("two")["id"]);
    }

    [Fact]
    public void FailedScanExitsFour_ForbiddenAnswerExitsSeven()
    {
        var folder = Unity("com.unity.c@3.0.0");
        // The arguments match a passing scan except for the project name, so the Failed status and
        // the exit code 4 come from the service's answer for this project.
        var failed = cloud.Run([.. Alice, "-s", folder, "-n", "failing"]);
        Assert.Equal(4, failed.ExitCode);
        Assert.Contains("Scan was not successful with status: Failed", failed.Output);

        // A read-only user may neither create a project nor scan an existing one.
        Assert.Equal(7, cloud.Run("-u", "viewer", "-p", "viewer-secret", "-s", folder, "-n", "viewed").ExitCode);
        // "failing" already exists from alice's run above, while "viewed" is new, so the two calls
        // cover both refusals.
        Assert.Equal(7, cloud.Run("-u", "viewer", "-p", "viewer-secret", "-s", folder, "-n", "failing").ExitCode);
    }

    [Fact]
    public void LocalOnlySavesTheEvidenceWithoutSigningIn()
    {
        // The evidence file goes into a fresh folder, so the test reads only this run's output.
        var evidence = Path.Combine(ProgramRunner.NewFolder(), "evidence.json");
        // The wrong password still exits 0 because -l skips the cloud analysis and with it the
        // sign-in.
        var run = cloud.Run("-u", "alice", "-p", "wrong", "-s", Unity("com.unity.c@3.0.0"), "-n", "local", "-l", "--save-evidence-path", evidence);
        Assert.True(run.ExitCode == 0, run.Output);
        Assert.Contains("omit the '-l/--disable-cloud-analysis' flag", run.Output);
        // The evidence holds the resolver results, and the first dependency of the first result is
        // the folder's single package.
        Assert.Equal("com.unity.c", (string)JObject.Parse(File.ReadAllText(evidence))["DependencyResolutionResults"]![0]!["Dependencies"]![0]!["Id"]!["Name"]);
    }

    [Fact]
    public void UploadsAnEarlierResultWithManifestsAndSast_RefusesMissingOrNonJsonFiles()
    {
        var folder = Unity("System.Data.SqlClient@4.8.0");
        var output = ProgramRunner.NewFolder();
        var result = Path.Combine(output, "result.json");
        // The offline verb writes the result that upload sends later, without signing in.
        Assert.Equal(0, ProgramRunner.Run("offline", "-s", folder, "-n", "up", "-r", result, "--logs-path", output).ExitCode);
        File.WriteAllText(Path.Combine(output, "sast.json"), "{\"results\":[]}");

        // Upload sends the earlier result, the manifests found under the scan folder and the SAST
        // file, all for project "up".
        var upload = cloud.Run(["upload", .. Alice, "-n", "up", "-r", result, "--manifests-path", folder, "--sast-result-path", Path.Combine(output, "sast.json")]);
        Assert.True(upload.ExitCode == 0, upload.Output);
        Assert.Contains("Medium severity vulnerabilities:\t1", upload.Output);
        var files = cloud.Get($"/api/scans/{ScanId(upload.Output)}")["files"]!;
        Assert.NotNull(files["Packages/manifest.json"]);
        // 14 is the length of the JSON text written to sast.json above.
        Assert.Equal(14, (int)files[".dormevia-sast-results.json"]);
        // Sending a SAST result turns exploitable path on in the project's settings.
        Assert.True((bool)cloud.Get($"/settings/projects/{cloud.Project("up")["id"]}")["enableExploitablePath"]);

        // A result path that does not exist is refused as a bad argument with 5.
        var missing = cloud.Run(["upload", .. Alice, "-n", "up", "-r", Path.Combine(output, "none.json")]);
        Assert.Equal(5, missing.ExitCode);
        Assert.Contains("must contain an json file", missing.Output);
        // Overwriting the result with text that is not JSON moves the failure from the argument
        // check (5) to reading the file (4).
        File.WriteAllText(result, "not json");
        var notJson = cloud.Run(["upload", .. Alice, "-n", "up", "-r", result]);
        Assert.Equal(4, notJson.ExitCode);
        Assert.Contains("Something went wrong deserializing the file", notJson.Output);
    }

    [Fact]
    public void CloudCallsGoThroughTheProxy_MalformedProxyExitsFive()
    {
        // Requests holds each request line the proxy saw: the method, the absolute URL and a
        // space.
        using var proxy = new ForwardingProxy();
        var folder = Unity("com.unity.c@3.0.0");
        // The proxy option takes the form type:host:port.
        var run = cloud.Run([.. Alice, "-s", folder, "-n", "proxied", "--proxies", $"http:127.0.0.1:{proxy.Port}"]);
        Assert.True(run.ExitCode == 0, run.Output);
        // The token request and the scan upload both went through the proxy, as their absolute
        // URLs in the request lines show.
        Assert.Contains(proxy.Requests, r => r.StartsWith($"POST {cloud.Cloud.Url}/identity/connect/token "));
        Assert.Contains(proxy.Requests, r => r.StartsWith($"POST {cloud.Cloud.Url}/api/scans "));
        // The same option without a port is refused as a bad argument.
        Assert.Equal(5, cloud.Run([.. Alice, "-s", folder, "-n", "proxied", "--proxies", "http:127.0.0.1"]).ExitCode);
    }
}
