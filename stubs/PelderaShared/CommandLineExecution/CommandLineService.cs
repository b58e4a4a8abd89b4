/*
 * Stand-in for the maker's command-line execution library (Peldera.CommandLineExecution): runs a
 * program on the local machine and captures its exit code, standard output and standard error.
 * A program that cannot be started (not installed) throws, as Process.Start does.
 */
using System.Diagnostics;
using Peldera.CommandLineExecution.Abstractions;

namespace Peldera.CommandLineExecution.Abstractions
{
    public sealed class CommandLineResult
    {
        public CommandLineResult(int exitCode, string output, string error)
        {
            ExitCode = exitCode;
            Output = output;
            Error = error;
        }

        public int ExitCode { get; }
        public string Output { get; }
        public string Error { get; }
        public bool Success => ExitCode == 0;
    }

    public interface ICommandLineService
    {
        Task<CommandLineResult> ExecuteAsync(string fileName, IEnumerable<string> arguments,
            string workingDirectory = null, IDictionary<string, string> environmentVariables = null,
            CancellationToken cancellationToken = default);
    }
}

namespace Peldera.CommandLineExecution.Implementations
{
    public sealed class LocalCommandLineService : ICommandLineService
    {
        public async Task<CommandLineResult> ExecuteAsync(string fileName, IEnumerable<string> arguments,
            string workingDirectory = null, IDictionary<string, string> environmentVariables = null,
            CancellationToken cancellationToken = default)
        {
            var startInfo = new ProcessStartInfo(fileName)
            {
                WorkingDirectory = string.IsNullOrEmpty(workingDirectory) ? Environment.CurrentDirectory : workingDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            foreach (var argument in arguments)
            {
                startInfo.ArgumentList.Add(argument);
            }

            foreach (var (name, value) in environmentVariables ?? new Dictionary<string, string>())
            {
                startInfo.Environment[name] = value;
            }

            using var process = Process.Start(startInfo)!;
            var output = process.StandardOutput.ReadToEndAsync(cancellationToken);
            var error = process.StandardError.ReadToEndAsync(cancellationToken);
            await process.WaitForExitAsync(cancellationToken);

            return new CommandLineResult(process.ExitCode, await output, await error);
        }
    }
}
