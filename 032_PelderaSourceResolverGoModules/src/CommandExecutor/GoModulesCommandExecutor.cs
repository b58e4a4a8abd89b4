/*
 * Runs the Go command-line tool for a module directory: it checks that go is present, downloads
 * modules so go.sum exists, prints the module graph, and fetches one module at a pinned version.
 * Each command goes through the shared command executor under the Go modules execution
 * environment. When the scan arguments list proxies, the built proxy string is passed as an
 * https_proxy environment variable to every command except the version check. Otherwise no
 * environment is added. Scan arguments are read once in the constructor and reused for every later
 * call.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.Infra;
using Peldera.SourceResolver.GoModules.GraphGenerator;

namespace Peldera.SourceResolver.GoModules.CommandExecutor;

public sealed class GoModulesCommandExecutor : IGoModulesCommandExecutor
{
    private const string DownloadDependenciesCommand = "go mod download";
    private const string GenerateDependencyGraphCommand = "go mod graph";
    private const string GetDependencyCommand = "go get {0}@{1}";
    private const string GetGoVersion = "go version";

    private readonly IProxyBuilder _proxyBuilder;
    private readonly ICommandExecutor _commandExecutor;
    private readonly IScanArguments _scanArguments;
    private readonly IExtendedLogger _logger;

    public GoModulesCommandExecutor(
        IScanArgumentsProvider scanArgumentsProvider,
        IProxyBuilder proxyBuilder,
        ICommandExecutor commandExecutor,
        IExtendedLogger logger)
    {
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _commandExecutor = commandExecutor;
        _proxyBuilder = proxyBuilder;
        _logger = logger;
    }

    public Task<bool> IsGoModulesInstalled()
    {
        var versionRequest = new CommandRequest(GetGoVersion, ExecutionEnvironment.GoModules);
        // Runs "go version" with no working directory and no proxy, and returns whatever
        // IsCommandSuccessfullyExecuted reports for it.
        return _commandExecutor.IsCommandSuccessfullyExecuted(versionRequest);
    }

    public async Task GenerateGoSum(string workingDirectory)
    {
        var proxyValue = GetProxyEnvironmentVariable();
        CommandResult downloadResult;
        // With no proxies configured, the request carries no environment; the computed proxy value
        // is passed only in the else branch.
        if (_scanArguments.Proxies.IsNullOrEmpty())
        {
            downloadResult = await _commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory,
                DownloadDependenciesCommand, ExecutionEnvironment.GoModules));
        }
        else
        {
            downloadResult = await _commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory,
                DownloadDependenciesCommand, proxyValue, ExecutionEnvironment.GoModules));
        }

        // A failed download is logged and not thrown, so the caller goes on to the graph command,
        // which reports its own failure.
        if (downloadResult.ExitCode != 0)
        {
            _logger.Warning("Failed to download the dependencies");
        }
    }

    public async Task<CommandResult> GenerateGraph(string workingDirectory, bool throwOnError = false)
    {
        var proxyEnv = GetProxyEnvironmentVariable();

        CommandResult result;
        if (_scanArguments.Proxies.IsNullOrEmpty())
        {
            result = await _commandExecutor.ExecuteCommand(
                new CommandRequest(workingDirectory, GenerateDependencyGraphCommand, ExecutionEnvironment.GoModules));
        }
        else
        {
            result = await _commandExecutor.ExecuteCommand(
                new CommandRequest(workingDirectory, GenerateDependencyGraphCommand, proxyEnv,
                    ExecutionEnvironment.GoModules));
        }

        // Throws only when asked; the fallback path uses the default false and parses whatever
        // output came back, even after a nonzero exit.
        if (throwOnError && result.ExitCode != 0)
        {
            throw new BuildDependenciesHierarchyException("Go modules Graph generator fail to execute",
                ResolvingModuleType.GoModules,
                GenerateDependencyGraphCommand,
                result.Error,
                result.Output);
        }

        return result;
    }

    public Task<CommandResult> InstallDependency(string workingDirectory, string name, string version)
    {
        var proxyValue = GetProxyEnvironmentVariable();
        var command = string.Format(GetDependencyCommand, name, version);
        return _scanArguments.Proxies.IsNullOrEmpty()
            ? _commandExecutor.ExecuteCommand(
                new CommandRequest(workingDirectory, command, ExecutionEnvironment.GoModules))
            : _commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory, command, proxyValue, ExecutionEnvironment.GoModules));
    }

    /// <summary>
    /// Asks the proxy builder for one proxy string from the configured list. A null or empty result
    /// yields null; otherwise it yields a one-entry map with https_proxy set to that string.
    /// </summary>
    private IDictionary<string, string>? GetProxyEnvironmentVariable()
    {
        var proxyValue = _proxyBuilder.GetProxy(_scanArguments.Proxies);
        return string.IsNullOrEmpty(proxyValue)
            ? null
            : new Dictionary<string, string> { { Constants.ProxyEnvVarName, proxyValue! } };
    }
}
