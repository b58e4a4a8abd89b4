/*
 * Builds Composer command lines and runs them through the generic command executor, tagging each
 * request with the Composer execution environment. Scan arguments are read once in the
 * constructor, so proxy settings stay fixed for the life of the instance. ExecuteComposerCommand
 * asks the proxy builder for one proxy URL. When one comes back, the command runs with that URL
 * set under a `<type>_proxy` variable for each configured proxy type; when none comes back, it
 * runs with no extra variables.
 */
using System.Collections.Generic;
using System.Linq;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Composer.Services;

public sealed class ComposerCommandExecutor : IComposerCommandExecutor
{
    private readonly ICommandExecutor _commandExecutor;
    private readonly IProxyBuilder _proxyBuilder;
    private readonly IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;

    public ComposerCommandExecutor(
        ICommandExecutor commandExecutor,
        IScanArgumentsProvider scanArgumentsProvider,
        IProxyBuilder proxyBuilder,
        IExtendedLogger logger)
    {
        _commandExecutor = commandExecutor;
        _proxyBuilder = proxyBuilder;
        _logger = logger;

        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }
    
    public Task<bool> IsComposerInstalled(string composerPath)
    {
        // Only whether `<composerPath> --version` succeeds is checked. No working directory is
        // given and the version text is not read.
        var commandRequest = new CommandRequest($"{composerPath} --version", ExecutionEnvironment.Composer);
        return _commandExecutor.IsCommandSuccessfullyExecuted(commandRequest);
    }

    public Task<CommandResult> ExecuteComposerCommand(string workingDirectory, string composerPath, string args)
    {
        _logger.Info($"Executing `{composerPath} {args}` in {nameof(workingDirectory)}={workingDirectory}");
        
        // The single URL goes to every proxy variable: with HTTP and HTTPS both configured,
        // http_proxy and https_proxy both receive it.
        var proxyUrl = _proxyBuilder.GetProxy(_scanArguments.Proxies, false);
        var environmentVariables = GetProxyEnvVarsNames(_scanArguments.Proxies.Keys);
        var envVars = new Dictionary<string, string>();
        if (! string.IsNullOrEmpty(proxyUrl))
        {
            envVars.AddRange(environmentVariables.ToDictionary(proxyEnvVarName => proxyEnvVarName, _ => proxyUrl));
        }

        var command = $"{composerPath} {args}";

        // The overload that takes environment variables is used only when at least one variable
        // was added.
        if (!envVars.IsNullOrEmpty())
        {
            return _commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory, command, envVars, ExecutionEnvironment.Composer));
        }

        return _commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory, command, ExecutionEnvironment.Composer));
    }

    /// <summary>
    /// Maps each proxy type to "&lt;type&gt;_proxy". Types other than HTTP and HTTPS map to null.
    /// </summary>
    private IEnumerable<string> GetProxyEnvVarsNames(IEnumerable<ProxyType> proxiesTypes)
    {
        var proxiesTypesAsStrings = proxiesTypes.Select(proxyType => proxyType switch
        {
            ProxyType.HTTP => "http",
            ProxyType.HTTPS => "https",
            _ => string.Empty
        });
        
        return proxiesTypesAsStrings.Select(type => string.IsNullOrEmpty(type) ? null : $"{type}_proxy");
    }
}
