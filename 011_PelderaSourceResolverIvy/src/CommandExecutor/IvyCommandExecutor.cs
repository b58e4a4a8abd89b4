/*
 * Runs the Ant build that makes Ivy write its dependency reports, and probes whether ant can be
 * invoked at all. Both GenerateReportFiles overloads go through ExecuteGenerateReportFiles; the
 * overload without a target name passes the ReportGenerationTargetName constant. That method runs
 * ant in the directory holding the build file and passes a configured proxy through the
 * environment variable named by ProxyEnvVarName. It appends any extra Ivy options from the scan
 * arguments and throws InstallDependenciesFailureException when the exit code is not zero.
 */
using System.IO.Abstractions;
using Peldera.Infra;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;
using static Peldera.SourceResolver.Ivy.Constants;

namespace Peldera.SourceResolver.Ivy.CommandExecutor;

public sealed class IvyCommandExecutor : IIvyCommandExecutor
{
    private readonly ICommandExecutor _commandExecutor;
    private readonly IProxyBuilder _proxyBuilder;
    private readonly IFileSystem _fileSystem;
    private readonly IScanArguments _scanArguments;

    /// <summary>
    /// Placeholders are the build file's name, the target and the extra options; e.g. with no extra
    /// options this formats as "ant -file build.xml generateIvyReportsForDependencyScan " with a
    /// trailing space.
    /// </summary>
    private const string BuildCommand = "ant -file {0} {1} {2}";
    /// <summary>
    /// Used only as a probe: IsIvyAvailable reports nothing but whether this command succeeds.
    /// </summary>
    private const string CheckAvailable = "ant -version";

    public IvyCommandExecutor(ICommandExecutor commandExecutor, IProxyBuilder proxyBuilder,
        IScanArgumentsProvider scanArgumentsProvider, IFileSystem fileSystem)
    {
        _commandExecutor = commandExecutor;
        _proxyBuilder = proxyBuilder;
        _fileSystem = fileSystem;
        // Scan arguments are fetched once here and reused by every later call on this instance.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public Task<bool> IsIvyAvailable()
    {
        return _commandExecutor.IsCommandSuccessfullyExecuted(new CommandRequest(
            CheckAvailable, ExecutionEnvironment.Ivy));
    }

    public async Task GenerateReportFiles(string baseDirectory, string buildFileRelativePath)
    {
        await ExecuteGenerateReportFiles(baseDirectory, buildFileRelativePath, ReportGenerationTargetName);
    }

    public async Task GenerateReportFiles(string baseDirectory, string buildFileRelativePath,
        string reportGenerationTargetName)
    {
        await ExecuteGenerateReportFiles(baseDirectory, buildFileRelativePath, reportGenerationTargetName);
    }

    // https://ant.apache.org/ivy/history/2.5.1/resolver/resolve.html (Read 'Implicit behavior' section)
    private async Task ExecuteGenerateReportFiles(string baseDirectory, string buildFileRelativePath,
        string reportGenerationTargetName)
    {
        // Ant runs from the build file's own directory, so only the file name goes into -file;
        // e.g. base /repo and mod/build.xml give working directory /repo/mod, while a bare
        // build.xml has an empty directory part and runs in /repo itself.
        var workingDirectory =
            _fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(buildFileRelativePath) ?? "");

        // An empty or null result means no proxy, and the request then carries no environment
        // overrides.
        var proxy = _proxyBuilder.GetProxy(_scanArguments.Proxies, true);
        Dictionary<string, string>? envVarProxy;
        if (string.IsNullOrEmpty(proxy))
        {
            envVarProxy = null;
        }
        else
        {
            envVarProxy = new Dictionary<string, string>();
            envVarProxy.Add(ProxyEnvVarName, proxy);
        }

        // If there is no entry for DependencyType.IVY, additionalBuildOptions stays null, and
        // string.Format writes null as an empty string.
        _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.IVY, out var additionalBuildOptions);
        var buildCommand =
            string.Format(BuildCommand, _fileSystem.Path.GetFileName(buildFileRelativePath),
                reportGenerationTargetName,
                additionalBuildOptions);

        CommandResult result;
        if (envVarProxy.IsNullOrEmpty())
        {
            result = await _commandExecutor.ExecuteCommand(new CommandRequest(
                workingDirectory, buildCommand, ExecutionEnvironment.Ivy));
        }
        else
        {
            result = await _commandExecutor.ExecuteCommand(new CommandRequest(
                workingDirectory, buildCommand, envVarProxy!,
                ExecutionEnvironment.Ivy));
        }

        // A non-zero exit code ends the run with the command text and the result's error and
        // output text attached to the exception.
        if (result.ExitCode != 0)
        {
            throw new SourceResolver.PackageManagersDomain.Exceptions.InstallDependenciesFailureException(
                $"Failed to run \"{buildCommand}\" command", ResolvingModuleType.Ivy, buildCommand,
                result.Error, result.Output);
        }
    }
}
