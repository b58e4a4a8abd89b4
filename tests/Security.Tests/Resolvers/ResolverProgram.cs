using System.Diagnostics;
using Newtonsoft.Json.Linq;

namespace Security.Tests.Resolvers;

/// <summary>
/// Runs the program's offline verb over a folder and reads the result file, one entry per manifest.
/// The package-manager tools are Debian's: /usr/bin comes first on PATH, and IsCloud=false makes
/// the resolvers call the local tool names (python3, not python).
/// </summary>
public static class ResolverProgram
{
    /// <summary>Debian's tools first (its python3 is the one with virtualenv and pip).</summary>
    public static readonly string SystemPath = "/usr/bin:/bin:" + Environment.GetEnvironmentVariable("PATH");

    public sealed record Dependency(string Name, string Version, bool IsDirect, bool IsDevelopment, string[] Children)
    {
        /// <summary>For example "alpha 1.0 direct dev [beta]".</summary>
        public override string ToString() =>
            $"{Name} {Version}{(IsDirect ? " direct" : "")}{(IsDevelopment ? " dev" : "")} [{string.Join(",", Children)}]";
    }

    public sealed record Result(string Status, string ModuleType, string Message, Dependency[] Dependencies)
    {
        public string Single(string name) => Dependencies.Single(d => d.Name == name).ToString();

        /// <summary>Every dependency as described by Dependency.ToString, sorted.</summary>
        public string[] All() => Dependencies.Select(d => d.ToString()).OrderBy(d => d, StringComparer.Ordinal).ToArray();
    }

    public static (int ExitCode, string Output, Dictionary<string, Result> Results) Offline(
        string scanFolder, IDictionary<string, string>? environment = null, params string[] extraArguments)
    {
        var outFolder = ProgramRunner.NewFolder();
        var resultFile = Path.Combine(outFolder, "result.json");
        var env = new Dictionary<string, string>
        {
            ["PATH"] = SystemPath,
            ["IsCloud"] = "false",
        };
        foreach (var (key, value) in environment ?? new Dictionary<string, string>())
        {
            env[key] = value;
        }

        var arguments = new[] { "offline", "-s", scanFolder, "-r", resultFile, "-n", "resolvers", "--logs-path", Path.Combine(outFolder, "logs") }
            .Concat(extraArguments).ToArray();
        var (exitCode, output) = ProgramRunner.Run(env, arguments);
        if (!File.Exists(resultFile))
        {
            throw new InvalidOperationException($"No result file (exit code {exitCode}):\n{output}");
        }

        var results = ((JArray)JObject.Parse(File.ReadAllText(resultFile))["DependencyResolutionResults"]!)
            .Cast<JObject>()
            .ToDictionary(r => (string)r["PackageManagerFile"]!, ToResult);
        return (exitCode, output, results);
    }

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

    public static void Write(string folder, string relativePath, string content)
    {
        var path = Path.Combine(folder, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
    }

    /// <summary>Runs a tool to prepare a test, with Debian's PATH; a non-zero exit code fails.</summary>
    public static void RunTool(string program, IDictionary<string, string>? environment, string? workingDirectory, params string[] args)
    {
        var startInfo = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
        startInfo.WorkingDirectory = workingDirectory ?? Environment.CurrentDirectory;
        foreach (var arg in args)
        {
            startInfo.ArgumentList.Add(arg);
        }

        startInfo.Environment["PATH"] = SystemPath;
        foreach (var (key, value) in environment ?? new Dictionary<string, string>())
        {
            startInfo.Environment[key] = value;
        }

        using var process = Process.Start(startInfo)!;
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
        {
            throw new InvalidOperationException($"{program} {string.Join(' ', args)} failed: {output}{error.Result}");
        }
    }
}
