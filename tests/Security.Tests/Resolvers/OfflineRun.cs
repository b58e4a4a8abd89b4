using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests.Resolvers;

/// <summary>
/// Runs the program's offline verb on a folder and reads the result file: one entry per manifest,
/// keyed by its relative path, read as JSON (Manifest, Status, Dependencies, Children), as records
/// (Results, or deconstructed with the exit code and output) or as lines (DependencyLines).
/// </summary>
public sealed class OfflineRun
{
    /// <summary>Debian's tools first (its python3 is the one with virtualenv and pip).</summary>
    public static readonly string SystemPath = "/usr/bin:/bin:" + Environment.GetEnvironmentVariable("PATH");

    public int ExitCode { get; private init; }
    public string Output { get; private init; }
    public IReadOnlyDictionary<string, JObject> Manifests { get; private init; }

    /// <summary>Runs `offline -s scanFolder` with the variables and arguments given; a non-zero exit code fails.</summary>
    public static OfflineRun Offline(string scanFolder, IDictionary<string, string>? environment = null, params string[] extraArguments)
    {
        var outFolder = ProgramRunner.NewFolder();
        var resultFile = Path.Combine(outFolder, "result.json");
        var arguments = new[] { "offline", "-s", scanFolder, "-r", resultFile, "-n", "demo", "--logs-path", Path.Combine(outFolder, "logs") }
            .Concat(extraArguments).ToArray();
        var (exitCode, output) = ProgramRunner.Run(environment, arguments);
        Assert.True(exitCode == 0, output);
        if (!File.Exists(resultFile))
        {
            throw new InvalidOperationException($"No result file (exit code {exitCode}):\n{output}");
        }

        return new OfflineRun
        {
            ExitCode = exitCode,
            Output = output,
            Manifests = ((JArray)JObject.Parse(File.ReadAllText(resultFile))["DependencyResolutionResults"]!).Cast<JObject>()
                .ToDictionary(r => (string)r["PackageManagerFile"]!)
        };
    }

    /// <summary>
    /// The package-manager tools are Debian's: /usr/bin comes first on PATH, and IsCloud=false makes
    /// the resolvers call the local tool names (python3, not python). The variables given go on top.
    /// </summary>
    public static Dictionary<string, string> DebianToolsEnvironment(IDictionary<string, string>? environment = null) =>
        Overlay(new Dictionary<string, string> { ["PATH"] = SystemPath, ["IsCloud"] = "false" }, environment);

    /// <summary>PATH with the folder of the stand-in of stubs/ named first.</summary>
    public static string PathWithStubFirst(string tool) => $"{ProgramRunner.StubFolder(tool)}:{Environment.GetEnvironmentVariable("PATH")}";

    private static Dictionary<string, string> Overlay(Dictionary<string, string> defaults, IDictionary<string, string>? environment)
    {
        foreach (var (key, value) in environment ?? new Dictionary<string, string>())
        {
            defaults[key] = value;
        }

        return defaults;
    }

    public JObject Manifest(string relativePath) =>
        Manifests.TryGetValue(relativePath, out var manifest) ? manifest : throw new Xunit.Sdk.XunitException($"{relativePath} not in result:\n{Output}");

    public static string Status(JObject manifest) => (string)manifest["DependencyResolverStatus"]!;

    /// <summary>A name@version listed both as a production and a development node gives the production one.</summary>
    public static Dictionary<string, JObject> Dependencies(JObject manifest) =>
        ((JArray)manifest["Dependencies"]!).Cast<JObject>()
            .GroupBy(d => $"{d["Id"]!["Name"]}@{d["Id"]!["Version"]}")
            .ToDictionary(g => g.Key, g => g.OrderBy(d => (bool)d["IsDevelopment"]!).First());

    public static string[] Children(JObject dependency) =>
        ((JArray)dependency["Children"]!).Select(c => $"{c["Name"]}@{c["Version"]}").OrderBy(n => n).ToArray();

    public sealed record Dependency(string Name, string Version, bool IsDirect, bool IsDevelopment, string[] Children)
    {
        /// <summary>For example "alpha 1.0 direct dev [beta]".</summary>
        public override string ToString() =>
            $"{Name} {Version}{(IsDirect ? " direct" : "")}{(IsDevelopment ? " dev" : "")} [{string.Join(",", Children)}]";
    }

    public sealed record Result(string Status, string ModuleType, string Message, Dependency[] Dependencies)
    {
        /// <summary>Every dependency as described by Dependency.ToString, sorted.</summary>
        public string[] All() => Dependencies.Select(d => d.ToString()).OrderBy(d => d, StringComparer.Ordinal).ToArray();
    }

    /// <summary>The manifests as records, children by name only.</summary>
    public Dictionary<string, Result> Results => Manifests.ToDictionary(m => m.Key, m => ToResult(m.Value));

    public void Deconstruct(out int exitCode, out string output, out Dictionary<string, Result> results) =>
        (exitCode, output, results) = (ExitCode, Output, Results);

    private static Result ToResult(JObject result) => new(
        (string)result["DependencyResolverStatus"]!,
        (string)result["ResolvingModuleType"]!,
        (string?)result["Message"] ?? string.Empty,
        ((JArray?)result["Dependencies"] ?? new JArray()).Select(d => new Dependency(
            (string)d["Id"]!["Name"]!,
            (string)d["Id"]!["Version"]!,
            (bool)d["IsDirect"]!,
            (bool)d["IsDevelopment"]!,
            ((JArray)d["Children"]!).Select(c => (string)c["Name"]!).OrderBy(n => n).ToArray())).ToArray());

    /// <summary>
    /// Each manifest's status and its dependencies as "name:version" with their flags and children,
    /// e.g. "debug:4.3.4 direct [ms:2.1.2]", sorted.
    /// </summary>
    public Dictionary<string, (string Status, List<string> Dependencies)> DependencyLines => Manifests.ToDictionary(
        r => r.Key,
        r => (Status(r.Value), ((JArray)r.Value["Dependencies"]!).Select(d =>
                $"{d["Id"]!["Name"]}:{d["Id"]!["Version"]}" +
                ((bool)d["IsDirect"]! ? " direct" : "") + ((bool)d["IsDevelopment"]! ? " dev" : "") +
                $" [{string.Join(",", d["Children"]!.Select(c => $"{c["Name"]}:{c["Version"]}").Order())}]")
            .Order().ToList()));

    /// <summary>Runs a tool to prepare a test, with Debian's PATH; a non-zero exit code fails.</summary>
    public static void RunTool(string program, IDictionary<string, string>? environment, string? workingDirectory, params string[] args)
    {
        var (exitCode, output) = ProgramRunner.RunProcess(program, Overlay(new Dictionary<string, string> { ["PATH"] = SystemPath }, environment),
            workingDirectory, args);
        if (exitCode != 0)
        {
            throw new InvalidOperationException($"{program} {string.Join(' ', args)} failed: {output}");
        }
    }

    /// <summary>Runs git in the folder; a non-zero exit code fails with git's output.</summary>
    public static void Git(string folder, params string[] arguments)
    {
        var (exitCode, output) = ProgramRunner.RunProcess("git", null, folder, arguments);
        Assert.True(exitCode == 0, output);
    }

    /// <summary>A jar holding only a manifest.</summary>
    public static void WriteJar(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var zip = System.IO.Compression.ZipFile.Open(path, System.IO.Compression.ZipArchiveMode.Create);
        using var writer = new StreamWriter(zip.CreateEntry("META-INF/MANIFEST.MF").Open());
        writer.Write("Manifest-Version: 1.0\r\n\r\n");
    }

    /// <summary>
    /// Maven-layout repository with org.example.demo:liba:1.0.0 (depends on libc:2.0.0), libb:1.1.0
    /// and libc:2.0.0, each a pom and a jar.
    /// </summary>
    public static void SeedMavenRepository(string root)
    {
        void Artifact(string artifact, string version, string dependencies)
        {
            var folder = Path.Combine(root, "org", "example", "demo", artifact, version);
            ProgramRunner.Write(folder, $"{artifact}-{version}.pom",
                "<project xmlns=\"http://maven.apache.org/POM/4.0.0\"><modelVersion>4.0.0</modelVersion>" +
                $"<groupId>org.example.demo</groupId><artifactId>{artifact}</artifactId><version>{version}</version>" +
                $"<dependencies>{dependencies}</dependencies></project>\n");
            WriteJar(Path.Combine(folder, $"{artifact}-{version}.jar"));
        }

        Artifact("liba", "1.0.0", "<dependency><groupId>org.example.demo</groupId><artifactId>libc</artifactId><version>2.0.0</version></dependency>");
        Artifact("libb", "1.1.0", "");
        Artifact("libc", "2.0.0", "");
    }
}
