using System.Diagnostics;

namespace Security.Tests;

/// <summary>
/// Runs the built command-line program (ScaResolver.dll, copied beside the tests) as the user
/// would, and returns its exit code and console output; makes the folders and files it runs on.
/// </summary>
public static class ProgramRunner
{
    public static string ProgramPath => Path.Combine(AppContext.BaseDirectory, "ScaResolver.dll");

    public static (int ExitCode, string Output) Run(IDictionary<string, string> environment, params string[] args) =>
        RunProcess("dotnet", environment, null, [ProgramPath, .. args]);

    /// <summary>
    /// Runs a program in the folder given (or the current one) with the variables given on top of
    /// this process's, and returns its exit code and its output followed by its errors.
    /// </summary>
    public static (int ExitCode, string Output) RunProcess(string program, IDictionary<string, string>? environment, string? workingDirectory,
        params string[] args)
    {
        var startInfo = new ProcessStartInfo(program)
        {
            RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = workingDirectory ?? string.Empty
        };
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

    /// <summary>Writes a file under the folder, making the folders on its way; returns its full path.</summary>
    public static string Write(string folder, string relativePath, string content)
    {
        var path = Path.Combine(folder, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }

    /// <summary>The stand-ins of stubs/ are copied beside the tests; they lose the execute bit on the way.</summary>
    public static string StubFolder(string tool)
    {
        var folder = Path.Combine(AppContext.BaseDirectory, "stubs", tool);
        var script = Path.Combine(folder, tool);
        File.SetUnixFileMode(script, File.GetUnixFileMode(script) | UnixFileMode.UserExecute);
        return folder;
    }
}
