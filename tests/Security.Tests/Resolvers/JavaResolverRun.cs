using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests.Resolvers;

/// <summary>
/// Runs the program's offline verb on a folder and reads the result file: one entry per manifest
/// with its status and the old-shape tree (dependencies with their children), keyed by "name@version".
/// </summary>
public sealed class JavaResolverRun
{
    public string Output { get; private init; }
    public IReadOnlyDictionary<string, JObject> Manifests { get; private init; }

    public static JavaResolverRun Offline(string scanFolder, IDictionary<string, string> environment, params string[] extraArgs)
    {
        var outFolder = ProgramRunner.NewFolder();
        var resultFile = Path.Combine(outFolder, "result.json");
        var args = new[] { "offline", "-s", scanFolder, "-r", resultFile, "-n", "demo", "--logs-path", outFolder }.Concat(extraArgs).ToArray();
        var (exitCode, output) = ProgramRunner.Run(environment, args);
        Assert.True(exitCode == 0, output);
        var json = JObject.Parse(File.ReadAllText(resultFile));
        return new JavaResolverRun
        {
            Output = output,
            Manifests = ((JArray)json["DependencyResolutionResults"]!).Cast<JObject>()
                .ToDictionary(r => (string)r["PackageManagerFile"]!)
        };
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

    /// <summary>The stand-ins of stubs/ are copied beside the tests; they lose the execute bit on the way.</summary>
    public static string StubFolder(string tool)
    {
        var folder = Path.Combine(AppContext.BaseDirectory, "stubs", tool);
        var script = Path.Combine(folder, tool);
        File.SetUnixFileMode(script, File.GetUnixFileMode(script) | UnixFileMode.UserExecute);
        return folder;
    }

    public static void Write(string path, string content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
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
            Write(Path.Combine(folder, $"{artifact}-{version}.pom"),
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
