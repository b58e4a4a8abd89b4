/*
 * Runs the nuget and dotnet command-line tools. It checks whether they are available or installed
 * and builds install command strings from a project path, a lock file path and an optional config
 * path. It runs those commands, either with environment variables or as a fallback, and returns
 * dotnet info and the installed SDK list as command results.
 */
using Peldera.SourceResolver.CommandExecution;

namespace Peldera.SourceResolver.Nuget.Services;

public interface INugetCommandExecutor
{
    Task<bool> IsNuGetAvailable(string? workingDirectory);
    Task<bool> IsInstalled();
    Task<bool> IsNugetInstalled();
    Task<bool> CheckNugetCliExists(string workingDirectory);
    Task<CommandResult> InstallCommand(string workingDirectory, string installCommand,
        IDictionary<string, string> environmentVariables);

    string GetNugetInstallCommand(string fullFilePath, string lockFilePath, string? nugetConfigPath);
    Task<CommandResult> RunFallbackInstallCommand(string workingDirectory, string installCommand);

    string GetInstallCommand(string fullFilePath, string lockFilePath, string? nugetConfigPath,
        bool shouldUseLatestSdk);

    Task<CommandResult> GetDotNetInfo();
    Task<CommandResult> GetDotNetListSdks();
}
