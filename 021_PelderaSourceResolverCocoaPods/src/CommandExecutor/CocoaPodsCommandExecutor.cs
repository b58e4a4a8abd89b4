/*
 * Runs CocoaPods through the shared command executor. One method checks that the pod tool answers
 * a version query, and the other runs pod install in a given directory to produce Podfile.lock.
 * Scan arguments are read once at construction and supply both the proxy list and any extra
 * install arguments. A non-zero exit from install becomes an exception carrying the error and
 * output.
 */
using Peldera.Infra;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;
using System.Linq;

namespace Peldera.SourceResolver.CocoaPods.CommandExecutor;

public interface ICocoaPodsCommandExecutor
{
    Task<bool> IsCocoaPodsAvailable();

    Task GeneratePodfileLock(string workingDirectory);
}

public sealed class CocoaPodsCommandExecutor : ICocoaPodsCommandExecutor
{
    private readonly IProxyBuilder _proxyBuilder; private readonly ICommandExecutor _commandExecutor; private readonly IScanArguments _scanArguments;

    /// <summary>
    /// The {0} slot takes the CocoaPods entry from AdditionalScanArguments.
    /// </summary>
    private const string InstallCommand = "pod install --allow-root {0}";
    private const string CheckAvailable = "pod --version --allow-root";

    public CocoaPodsCommandExecutor(ICommandExecutor commandExecutor, IProxyBuilder proxyBuilder, IScanArgumentsProvider scanArgumentsProvider)
    {
        _proxyBuilder = proxyBuilder;
        _commandExecutor = commandExecutor;
        // Scan arguments are fetched once here and reused by every GeneratePodfileLock call.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public Task<bool> IsCocoaPodsAvailable()
    {
        return _commandExecutor.IsCommandSuccessfullyExecuted(new CommandRequest(CheckAvailable, executionEnvironment: ExecutionEnvironment.CocoaPods));
    }

    public async Task GeneratePodfileLock(string workingDirectory)
    {
        var environmentVariables = new Dictionary<string, string>();
        // The proxy is requested without a protocol. When it is set, every name in
        // Constants.ProxyEnvVarsNames gets that same value.
        var proxyUrl = _proxyBuilder.GetProxy(_scanArguments.Proxies, includeProtocol: false);
        if (!string.IsNullOrEmpty(proxyUrl))
        {
            environmentVariables.AddRange(Constants.ProxyEnvVarsNames.ToDictionary(proxyEnvVarName => proxyEnvVarName, _ => proxyUrl));
        }
        // LC_ALL is set on every run, with or without a proxy, so pod runs under a UTF-8 locale.
        environmentVariables["LC_ALL"] = "en_US.UTF-8";
        // The TryGetValue result is ignored; with no CocoaPods entry, the out variable keeps its
        // default and that is formatted into the command.
        _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.COCOAPODS, out var additionalScanArguments);
        var command = string.Format(InstallCommand, additionalScanArguments);
        var result = await _commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory, command, environmentVariables,
            ExecutionEnvironment.CocoaPods));
        if (result.ExitCode != 0)
        {
            // The exception reports the unformatted template, not the command that was actually
            // run.
            throw new InstallDependenciesFailureException("Failed to generate Podfile.lock", ResolvingModuleType.CocoaPods, InstallCommand, result.Error, result.Output);
        }
    }
}
