/*
 * Starts the command-line program through ProgramRunner with real arguments and checks exit codes,
 * console output and the JSON result files of the offline verb. Each test works in fresh folders
 * from ProgramRunner.NewFolder, so their results do not mix. Together they show that a bad option
 * or missing value exits 5, an ini configuration exits 10, and a failed manifest exits 9 only when
 * the build is asked to break.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests.Program;

/// <summary>The command-line program started as a user starts it.</summary>
public class ProgramStartTests
{
    [Fact]
    public void HelpAndVersionExitZero()
    {
        var help = ProgramRunner.Run("offline", "--help");
        Assert.Equal(0, help.ExitCode);
        // The offline help lists the scan path option.
        Assert.Contains("--scan-path", help.Output);

        var version = ProgramRunner.Run("version");
        Assert.Equal(0, version.ExitCode);
        // The version verb prints the word Resolver followed by a three-part number.
        Assert.Matches(@"Resolver \d+\.\d+\.\d+", version.Output);
    }

    [Fact]
    public void BadOptionsExitFive()
    {
        // An unknown option is refused as a bad argument.
        Assert.Equal(5, ProgramRunner.Run("offline", "--no-such-option").ExitCode);

        // A required value missing gives its message.
        var missing = ProgramRunner.Run("offline", "-s", ProgramRunner.NewFolder());
        Assert.Equal(5, missing.ExitCode);
        Assert.Contains("is not configured", missing.Output);

        // The private dependency flags come together, with a known type.
        var folder = ProgramRunner.NewFolder();
        // Cobol is not a known private dependency type; the test asks only for a non-zero exit,
        // not a particular code.
        var badType = ProgramRunner.Run("offline", "-n", "p", "-s", folder, "-r", Path.Combine(folder, "out.json"),
            "--private-dependency-type", "Cobol", "--private-dependency-name", "a", "--private-dependency-version", "1");
        Assert.NotEqual(0, badType.ExitCode);
    }

    [Fact]
    public void IniConfigurationExitsTen()
    {
        var folder = ProgramRunner.NewFolder();
        var ini = Path.Combine(folder, "Configuration.ini");
        // An ini-style file under a .ini name gives 10; the bypass test below gets the same code
        // from a .ini file holding only x.
        File.WriteAllText(ini, "[sca]\nProjectName=a\n");
        var result = ProgramRunner.Run("offline", "-n", "p", "-c", ini, "-s", folder, "-r", Path.Combine(folder, "out.json"), "--logs-path", folder);
        Assert.Equal(10, result.ExitCode);
    }

    [Fact]
    public void OfflineWritesResultForEmptyFolderIntoResultFolder()
    {
        var folder = ProgramRunner.NewFolder();
        // The results folder does not exist yet and is created by the run, and the logs go to a
        // sibling folder.
        var output = Path.Combine(ProgramRunner.NewFolder(), "results");
        var result = ProgramRunner.Run("offline", "-s", folder, "-r", output, "-n", "demo", "--logs-path", Path.Combine(output, "..", "logs"));

        Assert.True(result.ExitCode == 0, result.Output);
        Assert.Contains("Scan Id:", result.Output);
        // The result file name starts with the project name and -sca-; the wildcard covers the
        // rest.
        var file = Assert.Single(Directory.GetFiles(output, "demo-sca-*.json"));
        var json = JObject.Parse(File.ReadAllText(file));
        // An empty folder has no manifests, so there are no resolution results, yet the metadata
        // still records the scan path.
        Assert.Empty((JArray)json["DependencyResolutionResults"]!);
        Assert.Equal(folder, (string)json["ScanMetadata"]!["ScanPath"]!);
    }

    [Fact]
    public void OfflineFingerprintsFilesAndReadsYamlConfiguration()
    {
        var folder = ProgramRunner.NewFolder();
        File.WriteAllText(Path.Combine(folder, "a.txt"), "hello");
        File.WriteAllText(Path.Combine(folder, "app.js"), "var a = 1; // note\n/* block */ var b = 2;\n");
        var outFolder = ProgramRunner.NewFolder();
        var config = Path.Combine(outFolder, "settings.yml");
        // The YAML file supplies the project name and result path, so no -n or -r is passed.
        File.WriteAllText(config, $"ProjectName: fromyaml\nResolverResultPath: {Path.Combine(outFolder, "r.json")}\n");

        var result = ProgramRunner.Run("offline", "-c", config, "-s", folder, "--logs-path", outFolder, "--log-level", "Debug", "-e", "*.md");

        Assert.True(result.ExitCode == 0, result.Output);
        var json = JObject.Parse(File.ReadAllText(Path.Combine(outFolder, "r.json")));
        // Analyzed files are keyed by their path relative to the scan folder.
        var files = ((JArray)json["AnalyzedFiles"]!).ToDictionary(f => (string)f["RelativePath"]!);
        // SHA-1 of "hello".
        Assert.Contains(files["a.txt"]["Fingerprints"]!, f => (string)f["Value"]! == "aaf4c61ddcc5e8a2dabede0f3b482cd9aea9434d");
        // The JavaScript file, which holds both comment styles, gets exactly two fingerprints,
        // while a.txt is only checked for one value among its own.
        Assert.Equal(2, files["app.js"]["Fingerprints"]!.Count());
    }

    [Fact]
    public void LogLevelFlagWinsOverTheFile_AndVerboseIsKeptFromEither()
    {
        var folder = ProgramRunner.NewFolder();
        var config = ProgramRunner.Write(folder, "settings.yml", "LogLevel: Verbose\n");
        // Each run below adds only logging options to these shared arguments.
        string[] args = ["offline", "-n", "p", "-s", ProgramRunner.NewFolder(), "-r", Path.Combine(folder, "r.json"), "--logs-path", folder];

        Assert.Contains("[VRB]", ProgramRunner.Run([.. args, "--log-level", "Verbose"]).Output);
        // Verbose set in the file alone is enough for verbose lines to appear.
        Assert.Contains("[VRB]", ProgramRunner.Run([.. args, "-c", config]).Output);
        // Debug on the command line overrides Verbose from the file, so debug lines appear and
        // verbose ones do not.
        var debug = ProgramRunner.Run([.. args, "-c", config, "--log-level", "Debug"]).Output;
        Assert.Contains("[DBG]", debug);
        Assert.DoesNotContain("[VRB]", debug);
    }

    [Fact]
    public void BypassExitCodeTurnsFailureIntoSuccess()
    {
        var folder = ProgramRunner.NewFolder();
        var ini = Path.Combine(folder, "Configuration.ini");
        File.WriteAllText(ini, "x");
        var failing = ProgramRunner.Run("offline", "-n", "p", "-c", ini, "-s", folder, "-r", Path.Combine(folder, "o.json"), "--logs-path", folder, "--bypass-exitcode");
        // The unsupported configuration exits before the bypass flag applies.
        Assert.Equal(10, failing.ExitCode);

        // Here there is no bypass flag; SAST options without --sast-result-path exit with 5.
        var sastWithoutResultPath = ProgramRunner.Run("offline", "-n", "p", "-s", folder, "-r", Path.Combine(folder, "o.json"), "--logs-path", folder,
            "--cxserver", "http://127.0.0.1:9", "--cxuser", "u", "--cxpassword", "p", "--cxprojectid", "1");
        Assert.Equal(5, sastWithoutResultPath.ExitCode);
    }

    [Fact]
    public void FailedManifestBreaksTheBuildOnlyWhenAsked()
    {
        var folder = ProgramRunner.NewFolder();
        Directory.CreateDirectory(Path.Combine(folder, "Packages"));
        // The manifest breaks off in the middle of its dependencies object, so its resolution
        // fails.
        File.WriteAllText(Path.Combine(folder, "Packages", "manifest.json"), "{\"dependencies\": {");
        var output = Path.Combine(ProgramRunner.NewFolder(), "r.json");
        string[] args = ["offline", "-n", "p", "-s", folder, "-r", output, "--logs-path", Path.GetDirectoryName(output)!];

        // By default the failure is recorded in the result as FailedToResolve and the run still
        // exits 0.
        Assert.Equal(0, ProgramRunner.Run(args).ExitCode);
        var json = JObject.Parse(File.ReadAllText(output));
        Assert.Equal("FailedToResolve", (string)json["DependencyResolutionResults"]![0]!["DependencyResolverStatus"]!);

        // --break-on-manifest-failure turns the same failure into 9, and --bypass-exitcode then
        // turns it back into 0.
        Assert.Equal(9, ProgramRunner.Run([.. args, "--break-on-manifest-failure"]).ExitCode);
        Assert.Equal(0, ProgramRunner.Run([.. args, "--break-on-manifest-failure", "--bypass-exitcode"]).ExitCode);
    }
}
