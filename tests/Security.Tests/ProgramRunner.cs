using System.Diagnostics;

namespace Security.Tests;

/// <summary>
/// Runs the built command-line program (ScaResolver.dll, copied beside the tests) as the user
/// would, and returns its exit code and console output.
/// </summary>
public static class ProgramRunner
{
    public static string ProgramPath => Path.Combine(AppContext.BaseDirectory, "ScaResolver.dll");

    public static (int ExitCode, string Output) Run(IDictionary<string, string> environment, params string[] args)
    {
        var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        startInfo.ArgumentList.Add(ProgramPath);
        foreach (var arg in args)
        {
            startInfo.ArgumentList.Add(arg);
        }

        foreach (var (key, value) in environment ?? new Dictionary<string, string>())
        {
            startInfo.Environment[key] = value;
        }

        using var process = Process.Start(startInfo)!;
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output + error.Result);
    }

    public static (int ExitCode, string Output) Run(params string[] args) => Run(null, args);

    public static string NewFolder()
    {
        var path = Path.Combine(Path.GetTempPath(), "sca-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }
}
