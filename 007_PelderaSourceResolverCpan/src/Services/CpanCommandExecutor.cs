/*
 * Runs carton commands through the shared command executor in the CPAN execution environment. Each
 * command line joins the tool path, its arguments and any extra CPAN arguments from the scan. When
 * a proxy URL is available, the scan's proxy settings become environment variables. A separate
 * version check reports whether the tool runs at all.
 */
namespace Peldera.SourceResolver.Cpan.Services;

using CommandExecution;
using CommandExecution.ExecutionEnvironments;
using Infrastructure;
using Infrastructure.HttpRequests;
using Infrastructure.ScanConfiguration;
using Infrastructure.ScanArgumentsConfiguration;
using Infrastructure.Utils;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using PackageManagersDomain.ProxyBuilder;

public sealed class CpanCommandExecutor : ICpanCommandExecutor
{
    private ICommandExecutor _commandExecutor;
    private IProxyBuilder _proxyBuilder;
    private IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;

    public CpanCommandExecutor(ICommandExecutor commandExecutor, IScanArgumentsProvider scanArgumentsProvider, IProxyBuilder proxyBuilder, IExtendedLogger logger)
    {
        _commandExecutor = commandExecutor;
        _proxyBuilder = proxyBuilder;
        _logger = logger;

        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public Task<CommandResult> ExecuteCpanCommand(string workingDirectory, string cpanPath, string args)
    {
        _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.CPAN, out var cpanAdditionalScanArguments);

        // For example path carton, args install and extra arguments E give the line "carton
        // install E".
        var cpanCommand = $"{cpanPath} {args} {cpanAdditionalScanArguments}";

        _logger.Warning($"Executing `{cpanCommand}` in {nameof(workingDirectory)}={workingDirectory}");

        var proxyUrl = _proxyBuilder.GetProxy(_scanArguments.Proxies);
        var proxyEnvVarNames = GetProxyEnvVarsNames(_scanArguments.Proxies.Keys);
        var environmentVariables = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(proxyUrl))
        {
            // Every proxy type in the scan gets the same single URL, so HTTP and HTTPS entries
            // both receive it under http_proxy and https_proxy.
            environmentVariables.AddRange(proxyEnvVarNames.ToDictionary(proxyEnvVarName => proxyEnvVarName, _ => proxyUrl));
        }

        // Without a proxy URL the dictionary stays empty and the overload without environment
        // variables is used.
        if (!environmentVariables.IsNullOrEmpty())
        {
            return _commandExecutor.ExecuteCommand(
                new CommandRequest(
                    workingDirectory,
                    cpanCommand,
                    environmentVariables,
                    ExecutionEnvironment.Cpan));
        }

        return _commandExecutor.ExecuteCommand(
            new CommandRequest(
                workingDirectory,
                cpanCommand,
                ExecutionEnvironment.Cpan));
    }

    private IEnumerable<string> GetProxyEnvVarsNames(IEnumerable<ProxyType> proxiesTypes)
    {
        // HTTP becomes http_proxy and HTTPS becomes https_proxy; any other proxy type yields null.
        return proxiesTypes.Select(proxyType => proxyType switch
        {
            ProxyType.HTTP => "http",
            ProxyType.HTTPS => "https",
            _ => string.Empty
        }).Select(type => string.IsNullOrEmpty(type) ? null : type + "_proxy");
    }

    public Task<bool> IsCpanInstalled(string cpanPath)
    {
        // True when "<path> --version" runs successfully; CpanService.IsInstalled calls this, and
        // the resolver starts it in its constructor.
        return _commandExecutor.IsCommandSuccessfullyExecuted(new CommandRequest($"{cpanPath} --version", ExecutionEnvironment.Cpan));
    }
}
