/*
 * Builds and runs NuGet and dotnet commands that restore packages for a scanned project. Every
 * command goes through ICommandExecutor in an execution environment chosen by a feature flag.
 * Restore commands built for dotnet take one of two forms: `dotnet restore` with its flags, or
 * running an MSBuild DLL with equivalent `-property:` switches. MsBuildPathEvaluatorService picks
 * between them and calls back into this class for `dotnet --info` and `dotnet --list-sdks`. Scan
 * arguments, read once in the constructor, supply the nuget CLI path, proxies, extra arguments per
 * dependency type and the flag that selects the MSBuild route.
 */
using Peldera.Infra;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.PackageManagersDomain;
using System.IO.Abstractions;
using System.Text;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Nuget.Services;

public sealed class NugetCommandExecutor : INugetCommandExecutor
{
    /// <summary>
    /// Used as the executable when no nuget CLI path is configured.
    /// </summary>
    private const string NugetCheckCommand = "nuget";

    private const string NugetRestoreCommandFormat = "{0} restore";

    private readonly ICommandExecutor _commandExecutor;
    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly IScanArguments _scanArguments;

    /// <summary>
    /// Null until the first CheckNugetCliExists call. After that it keeps that result, including
    /// false, for the life of the instance.
    /// </summary>
    private bool? _isNugetPresent;
    private readonly MsBuildPathEvaluatorService _msbuildService;
    private readonly IFeatureFlags _featureFlags;

    public NugetCommandExecutor(ICommandExecutor commandExecutor,
        IOperatingSystemProvider operatingSystemProvider,
        IScanArgumentsProvider scanArgumentsProvider,
        IFileSystem fileSystem,
        IFeatureFlagsProvider featureFlagsProvider
        )
    {
        _commandExecutor = commandExecutor;
        _operatingSystemProvider = operatingSystemProvider;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        // The evaluator's constructor only stores this reference. Its commands run later, after
        // _featureFlags is assigned below.
        _msbuildService = new MsBuildPathEvaluatorService(this, fileSystem);
        _featureFlags = featureFlagsProvider.GetFeatureFlags();
    }

    /// <summary>
    /// Evaluated on every access, so each command uses the flag value read at construction.
    /// </summary>
    private ExecutionEnvironment NugetEnvironment =>
        _featureFlags.Dotnet8Enabled ? ExecutionEnvironment.NugetDotnet8 : ExecutionEnvironment.NugetDotnet7;

    /// <summary>
    /// Runs the nuget executable with no arguments. A null result or a non-zero exit code counts as
    /// unavailable.
    /// </summary>
    public async Task<bool> IsNuGetAvailable(string workingDirectory)
    {
        var nugetExecutable = GetNugetExecutable();
        var result =
            await _commandExecutor.ExecuteCommand(
                new CommandRequest(workingDirectory,nugetExecutable, NugetEnvironment));
        return result != null && result.ExitCode == 0;
    }

    public async Task<CommandResult> RunFallbackInstallCommand(string workingDirectory, string installCommand)
    {
        return await _commandExecutor
                     .ExecuteCommand(new CommandRequest(workingDirectory, installCommand, NugetEnvironment));
    }

    public async Task<CommandResult> InstallCommand(string workingDirectory,
                                                    string installCommand,
                                                    IDictionary<string, string> environmentVariables)
    {
        // When no proxies are configured, the given environment variables are not passed;
        // otherwise they are added to the request.
        return _scanArguments.Proxies.IsNullOrEmpty()
            ? await _commandExecutor
                  .ExecuteCommand(new CommandRequest(workingDirectory, installCommand, NugetEnvironment))
            : await _commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory,
                                                                       installCommand,
                                                                       environmentVariables,
                                                                       NugetEnvironment));
    }

    private string GetNugetExecutable()
    {
        // A whitespace-only configured path is treated as absent.
        if (!string.IsNullOrWhiteSpace(_scanArguments.NugetCliPath))
        {
            return _scanArguments.NugetCliPath;
        }

        return NugetCheckCommand;
    }

    /// <summary>
    /// The result has the form "nuget restore -ConfigFile &lt;cfg&gt; -Force -NonInteractive
    /// -ForceEnglishOutput -ForceEvaluate -UseLockFile -LockFilePath &lt;lock&gt; &lt;project&gt;".
    /// The -ConfigFile part appears only when a config path is given.
    /// </summary>
    private string GenerateNugetRestoreCommand(string fullFilePath, string lockFilePath, string nugetConfigPath = null)
    {
        var command = new StringBuilder(string.Format(NugetRestoreCommandFormat, GetNugetExecutable()));
        if (!string.IsNullOrEmpty(nugetConfigPath))
        {
            command.Append(
                $" -ConfigFile {PathUtil.SanitizeFilePath(_operatingSystemProvider, nugetConfigPath)}");
        }

        command.Append(" -Force -NonInteractive -ForceEnglishOutput -ForceEvaluate");
        command.Append(
            $" -UseLockFile -LockFilePath {PathUtil.SanitizeFilePath(_operatingSystemProvider, lockFilePath)}");
        command.Append($" {PathUtil.SanitizeFilePath(_operatingSystemProvider, fullFilePath)}");

        return command.ToString();
    }

    public async Task<bool> CheckNugetCliExists(string workingDirectory)
    {
        //Keep cached version of the flag
        _isNugetPresent ??= await IsNuGetAvailable(workingDirectory);
        // Once the flag is set, the workingDirectory of later calls is not used.
        return _isNugetPresent.Value;
    }

    public string GetNugetInstallCommand(string fullFilePath, string lockFilePath, string nugetConfigPath)
    {
        // With no entry for NUGET, additionalScanArguments stays null; concatenating it gives an
        // empty string, and Trim removes the trailing space.
        _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.NUGET,
                                                           out var additionalScanArguments);

        return (GenerateNugetRestoreCommand(fullFilePath, lockFilePath, nugetConfigPath)
                + " " + additionalScanArguments).Trim();
    }

    public string GetInstallCommand(string fullFilePath,
                                    string lockFilePath,
                                    string nugetConfigPath,
                                    bool shouldUseLatestSdk = false)
    {
        _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.NUGET,
                                                           out var additionalScanArguments);

        // The async builder is waited on synchronously so that this method can return a plain
        // string.
        var command = GenerateDotnetRestoreCommand(fullFilePath, lockFilePath, nugetConfigPath, shouldUseLatestSdk).GetAwaiter()
                                                                                               .GetResult();

        return (command + " " + additionalScanArguments).Trim();
    }

    /// <summary>
    /// Read from the scan arguments on each use; it is the first condition of the MSBuild route
    /// check.
    /// </summary>
    private bool IsCloud => _scanArguments.ShouldResolvePartialResults;

    private async Task<string> GetDotnetBaseForRestoreCommand(bool shouldUseLatestSdk)
    {
        // Because && short-circuits, the dotnet commands behind MsBuildRequired and MsBuildDllPath
        // run only when IsCloud is true and shouldUseLatestSdk is false.
        var commandBuilder = new StringBuilder("dotnet ");
        // The MSBuild DLL route is used only in hosted scans, when the latest SDK was not
        // requested, the installed SDK is newer than 6.0.202 and an MSBuild DLL path is found.
        // Otherwise the command uses dotnet restore.
        if (IsCloud && !shouldUseLatestSdk && await _msbuildService.MsBuildRequired() && await _msbuildService.MsBuildDllPath() != null)
        {
            // This gives, for example, "dotnet /usr/share/dotnet/sdk/6.0.100/MSBuild.dll
            // /t:Restore".
            commandBuilder.Append(await _msbuildService.MsBuildDllPath()).Append(" /t:Restore");
        }
        else
        {
            commandBuilder.Append("restore");
        }


        return commandBuilder.ToString();
    }

    private async Task<string> GenerateDotnetRestoreCommand(string fullFilePath,
                                                            string lockFilePath,
                                                            string nugetConfigPath = null,
                                                            bool shouldUseLatestSdk = false)
    {
        // The base ends with a " {0}" placeholder that string.Format at the end fills with the
        // options and project path assembled below.
        var commandFormat = await GetDotnetBaseForRestoreCommand(shouldUseLatestSdk) + " {0}";
        var command = new StringBuilder();

        // A config option is added only when a config path is given.
        if (!string.IsNullOrEmpty(nugetConfigPath))
        {
            var configPath = PathUtil.SanitizeFilePath(_operatingSystemProvider, nugetConfigPath);
            // This repeats the same check as the base command, so the option syntax
            // always matches the form chosen there: MSBuild properties for the DLL route, and
            // dotnet restore flags otherwise.
            if (IsCloud && !shouldUseLatestSdk && await _msbuildService.MsBuildRequired() && await _msbuildService.MsBuildDllPath() != null)
            {
                command.Append($"-property:RestoreConfigFile={configPath} ");
            }
            else
            {
                command.Append($"--configfile {configPath} ");
            }
        }

        // Each evaluation of this condition runs `dotnet --info` again through MsBuildRequired.
        if (IsCloud && !shouldUseLatestSdk && await _msbuildService.MsBuildRequired() && await _msbuildService.MsBuildDllPath() != null)
        {
            // These properties give the MSBuild route the same behavior as the restore flags in
            // the other branch: ignore failed sources, no recursion into references, forced
            // evaluation and use of the given lock file.
            command.Append("-property:RestoreIgnoreFailedSources=true -property:RestoreRecursive=false "+
                           "-property:RestoreForceEvaluate=true ");
            command.Append("-property:RestorePackagesWithLockFile=true "+
                           $"-property:NuGetLockFilePath={PathUtil.SanitizeFilePath(_operatingSystemProvider, lockFilePath)} ");
            command.Append($"{PathUtil.SanitizeFilePath(_operatingSystemProvider, fullFilePath)}");
        }
        else
        {
            // The full command reads "dotnet restore [--configfile <cfg>] --ignore-failed-sources
            // --no-dependencies --force-evaluate --use-lock-file --lock-file-path <lock>
            // <project>".
            command.Append("--ignore-failed-sources --no-dependencies --force-evaluate --use-lock-file"
                           + " --lock-file-path " + PathUtil.SanitizeFilePath(_operatingSystemProvider, lockFilePath) + " "
                           + PathUtil.SanitizeFilePath(_operatingSystemProvider, fullFilePath));
        }

        return string.Format(commandFormat, command);
    }

    #region Other methods

    /// <summary>
    /// A successful `dotnet --version` is taken to mean that the dotnet CLI is installed.
    /// </summary>
    public Task<bool> IsInstalled()
    {
        return _commandExecutor.IsCommandSuccessfullyExecuted(new CommandRequest("dotnet --version", NugetEnvironment));
    }

    /// <summary>
    /// Unlike CheckNugetCliExists, this result is not cached, and the command runs without a
    /// working directory.
    /// </summary>
    public Task<bool> IsNugetInstalled()
    {
        return _commandExecutor.IsCommandSuccessfullyExecuted(new CommandRequest(GetNugetExecutable(),
                                                                                 NugetEnvironment));
    }

    /// <summary>
    /// MsBuildPathEvaluatorService reads the version and base path from this output. The raw
    /// result, including its exit code, is returned.
    /// </summary>
    public Task<CommandResult> GetDotNetInfo()
    {
        return _commandExecutor.ExecuteCommand(new CommandRequest("dotnet --info", NugetEnvironment));
    }

    /// <summary>
    /// MsBuildPathEvaluatorService raises a PrerequisiteException when this exits with a non-zero
    /// code.
    /// </summary>
    public Task<CommandResult> GetDotNetListSdks()
    {
        return _commandExecutor.ExecuteCommand(new CommandRequest("dotnet --list-sdks", NugetEnvironment));
    }

    #endregion
}
