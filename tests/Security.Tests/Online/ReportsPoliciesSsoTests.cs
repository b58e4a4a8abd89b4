using System.Diagnostics;
using System.IO.Compression;
using Xunit;
using static Security.Tests.Online.OnlineFixture;

namespace Security.Tests.Online;

/// <summary>Reports, policies, the severity threshold and single sign-on against the cloud stand-in (A6h–A6j, B1, B6, B7).</summary>
public sealed class ReportsPoliciesSsoTests(OnlineFixture cloud) : IClassFixture<OnlineFixture>
{
    [Fact]
    public void ExportsEachReportTypeAndExtension_ThresholdExceededExitsSix()
    {
        var reports = ProgramRunner.NewFolder();
        // Of the eight type and extension pairs, six files appear. Risk gets all four extensions,
        // its Csv written as a zip holding one CSV per --report-content entry. CycloneDx gets only
        // Json and Xml, and its Pdf request is refused with a message.
        var run = cloud.Run([.. Alice, "-s", Unity("System.Data.SqlClient@4.8.0"), "-n", "reports", "--severity-threshold", "Medium",
            "--report-type", "Risk,CycloneDx", "--report-extension", "Json,Xml,Csv,Pdf", "--report-content", "Packages,Vulnerabilities", "--report-path", reports]);

        // The medium finding meets the Medium threshold, so the run exits with 6, and the reports
        // are still written.
        Assert.Equal(6, run.ExitCode);
        Assert.Contains("Threshold exceeded!", run.Output);
        var id = ScanId(run.Output);
        // Each file name carries an SCA_ prefix and a _<scan id> suffix; both are stripped so the
        // list can be compared with fixed names.
        Assert.Equal(new[] { "CycloneDxReport.json", "CycloneDxReport.xml", "RiskReport.json", "RiskReport.pdf", "RiskReport.xml", "RiskReport.zip" },
            Directory.GetFiles(reports).Select(f => Path.GetFileName(f).Replace($"_{id}", "").Replace("SCA_", "")).Order());
        Assert.Contains("CVE-2022-41064", File.ReadAllText(Path.Combine(reports, $"SCA_RiskReport_{id}.json")));
        // The PDF is read as text only to check that it starts with the PDF header.
        Assert.StartsWith("%PDF-1.4", File.ReadAllText(Path.Combine(reports, $"SCA_RiskReport_{id}.pdf")));
        using var csv = ZipFile.OpenRead(Path.Combine(reports, $"SCA_RiskReport_{id}.zip"));
        Assert.Equal(["Packages.csv", "Vulnerabilities.csv"], csv.Entries.Select(e => e.Name).Order());
        Assert.Contains("System.Data.SqlClient", File.ReadAllText(Path.Combine(reports, $"SCA_CycloneDxReport_{id}.xml")));
        Assert.Contains("Extension Pdf not valid for CycloneDx Report Type", run.Output);
    }

    [Fact]
    public void BreakingPolicyExitsEightBeforeTheThreshold_ThresholdAboveFindingsPasses()
    {
        // The high finding breaks a policy and gives 8, and the threshold message is missing, so
        // the policy check decides the run before the threshold does.
        var high = cloud.Run([.. Alice, "-s", Unity("Newtonsoft.Json@12.0.1"), "-n", "high", "--severity-threshold", "Medium", "--report-type", "None"]);
        Assert.Equal(8, high.ExitCode);
        Assert.Contains("No high vulnerabilities:\t\tHigh severity", high.Output);
        Assert.DoesNotContain("Threshold exceeded!", high.Output);

        // A High threshold sits above the medium finding and no policy is violated, so this run
        // passes.
        var medium = cloud.Run([.. Alice, "-s", Unity("System.Data.SqlClient@4.8.0"), "-n", "medium", "--severity-threshold", "High", "--report-type", "None"]);
        Assert.True(medium.ExitCode == 0, medium.Output);
        Assert.DoesNotContain("Violated policies found", medium.Output);
    }

    [Fact]
    public void LowThreshold_FromTheFlagOrTheFile_FailsOnAMediumFinding()
    {
        var folder = Unity("System.Data.SqlClient@4.8.0");
        // A Low threshold sits below the medium finding, so the flag alone fails the run with 6.
        var flag = cloud.Run([.. Alice, "-s", folder, "-n", "low", "--severity-threshold", "Low", "--report-type", "None"]);
        Assert.True(flag.ExitCode == 6, flag.Output);

        // The same threshold read from a YAML configuration gives the same exit code; the file
        // also sets the report wait delay to one second.
        var configuration = ProgramRunner.Write(ProgramRunner.NewFolder(), "Configuration.yml",
            "SeverityThreshold: Low\nScanReportWaitForFinishDelayInSeconds: 1\n");
        var file = cloud.Run([.. Alice, "-s", folder, "-n", "low", "-c", configuration, "--report-type", "None"]);
        Assert.True(file.ExitCode == 6, file.Output);
    }

    [Fact]
    public void SignsInThroughTheSamlProviderInTheBrowser_UnknownProviderExitsThree()
    {
        var folder = Unity("com.unity.c@3.0.0");
        // A provider name the program does not know exits with 3, the same code a refused password
        // gives.
        Assert.Equal(3, cloud.Run("--sso-provider", "Nope", "-s", folder, "-n", "sso").ExitCode);

        // The browser stand-in (stubs/CloudService/browser/xdg-open) signs in at the provider's page as bob.
        var browser = new Dictionary<string, string>
        {
            ["PATH"] = Path.Combine(AppContext.BaseDirectory, "browser") + ":" + Environment.GetEnvironmentVariable("PATH"),
            ["SSO_USERNAME"] = "bob", ["SSO_PASSWORD"] = "bob-secret"
        };
        // The browser folder is put first on PATH, so the program's browser launch finds the
        // script there before any system one.
        var saml = cloud.Run(browser, "--sso-provider", "acmesaml", "-s", folder, "-n", "sso", "--report-type", "None");
        Assert.True(saml.ExitCode == 0, saml.Output);
        Assert.Contains("Project sso created", saml.Output);
    }

    [ChromiumFact]
    public void SignsInThroughTheMasterAccessControlProviderInChromium()
    {
        // A virtual display for the visible browser; Xvfb writes the display number it took on stdout.
        using var xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { RedirectStandardOutput = true })!;
        try
        {
            // Reading one line waits until Xvfb has taken a display, so DISPLAY below names a
            // running one.
            var display = xvfb.StandardOutput.ReadLine();
            // Bounded: a browser left behind would hold the program's output open; ending Xvfb ends it.
            var running = Task.Run(() => cloud.Run(new Dictionary<string, string> { ["DISPLAY"] = $":{display}", ["PUPPETEER_EXECUTABLE_PATH"] = "/usr/bin/chromium" },
                "--sso-provider", "AcmeAccess", "-s", Unity("com.unity.c@3.0.0"), "-n", "sso-mac", "--report-type", "None"));
            // Waiting on the task limits the test to two minutes; on a timeout the assertion fails
            // and finally still kills Xvfb.
            Assert.True(running.Wait(TimeSpan.FromMinutes(2)), "the sign-in in the browser did not finish");
            var run = running.Result;
            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Contains("Project sso-mac created", run.Output);
        }
        finally
        {
            // Runs on every path, so the display never outlives the test.
            xvfb.Kill();
        }
    }

    private sealed class ChromiumFactAttribute : FactAttribute
    {
        /// <summary>
        /// Skip is set in the constructor, so every test carrying this attribute is skipped when
        /// either program is missing; null lets it run.
        /// </summary>
        public ChromiumFactAttribute() => Skip = File.Exists("/usr/bin/chromium") && File.Exists("/usr/bin/Xvfb")
            ? null : "needs /usr/bin/chromium and /usr/bin/Xvfb (apt-get install chromium xvfb xauth)";
    }
}
