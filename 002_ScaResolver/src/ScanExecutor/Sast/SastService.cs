/*
 * Runs a SAST scan through a proxy when credentials and a project are configured, and keeps the
 * SCA project's exploitable-path setting in line with the outcome. When a non-default SCA project
 * id is given, the setting is switched on before a valid scan. It is switched off when the
 * settings are invalid or the scan throws. Errors do not escape the scan call: they are logged and
 * an empty string is returned.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SastCorrelationInfra.Interfaces;
using Peldera.SastCorrelationInfra.Model;
using ScaAppClient;

namespace ScaResolver.ScanExecutor.Sast;

public sealed class SastService : ISastService
{
    private readonly ISastProxyProvider _sastProxy;
    /// <summary>
    /// Optional; without it the exploitable-path setting is never changed and only a warning is
    /// logged.
    /// </summary>
    private readonly IScaAppClient? _scaAppClient;
    private readonly IClientProxyService _clientProxyService;
    private readonly IExtendedLogger _logger;

    public SastService(ISastProxyProvider sastProxy, IExtendedLogger logger, IClientProxyService clientProxyService, IScaAppClient? scaAppClient = null)
    {
        _scaAppClient = scaAppClient;
        _sastProxy = sastProxy;
        _clientProxyService = clientProxyService;
        _logger = logger;
    }

    public async Task<string> ScanSastScanAsync(SastScanArguments arguments, string scanPath, Guid scaProjectId = default)
    {
        try
        {
            if (CreateAndValidateSastScanRequest(arguments, scanPath, out var scanRequest))
            {
                _logger.Debug("On prem mode enabled, running with local SAST server mode");
                // A default Guid means no SCA project was given, so its setting is left alone.
                if (!scaProjectId.Equals(default))
                {
                    await ToggleExploitablePath(scaProjectId, true);
                }

                // A null proxy result becomes an empty string, so callers always receive a string.
                return await _sastProxy.RunSastProxyScanAsync(scanRequest!).ConfigureAwait(false) ?? string.Empty;
            }

            _logger.Warning("Invalid SAST settings, sast scan skipped");
            if (!scaProjectId.Equals(default))
            {
                await ToggleExploitablePath(scaProjectId, false);
            }

            return string.Empty;

        }
        catch (Exception ex)
        {
            _logger.Error("Unable to scan SAST scan", ex);
            if (!scaProjectId.Equals(default))
            {
                // A failure while switching the setting off is logged and swallowed, so the method
                // still returns an empty string.
                try
                {
                    await ToggleExploitablePath(scaProjectId, false);
                }
                catch (Exception toggleEx)
                {
                    _logger.Error("Unable to disable exploitable path", toggleEx);
                }
            }

            return string.Empty;
        }
    }

    public async Task ToggleExploitablePath(Guid scaProjectId, bool enableExploitablePath)
    {
        if (_scaAppClient == null)
        {
            _logger.Warning("SCA app client is not available, exploitable path setting not updated");
            return;
        }

        // Reads the current settings and writes them back only when the flag differs, so no update
        // call is made when nothing changes.
        var settings = await _scaAppClient.GetProjectSettings(scaProjectId);
        if (settings.EnableExploitablePath != enableExploitablePath)
        {
            settings.EnableExploitablePath = enableExploitablePath;
            await _scaAppClient.UpsertProjectSettings(scaProjectId, settings);
        }
    }

    /// <summary>
    /// Requires a user name, a password and at least one of project id or project name; the server
    /// address is not checked here. On success the request uses password authentication and the
    /// proxy from the client proxy service; on failure scanRequest stays null.
    /// </summary>
    private bool CreateAndValidateSastScanRequest(SastScanArguments arguments, string scanPath, out SastProxyScanRequest? scanRequest)
    {
        scanRequest = null;

        if (string.IsNullOrEmpty(arguments.SastUserName))
        {
            _logger.Warning("Sast user name is empty");
            return false;
        }

        if (string.IsNullOrEmpty(arguments.SastPassword))
        {
            _logger.Warning("Sast password is empty");
            return false;
        }

        if (string.IsNullOrEmpty(arguments.SastProjectId) && string.IsNullOrEmpty(arguments.SastProjectName))
        {
            _logger.Warning("Sast project Id and project Name are empty");
            return false;
        }

        scanRequest = new SastProxyScanRequest(
            new SastServerSettings(
                arguments.SastServer,
                arguments.SastUserName,
                new SastServerAuthenticationDetails("password", arguments.SastPassword),
                scanPath,
                arguments.SastProjectId,
                arguments.SastProjectName,
                _clientProxyService.GetClientProxy()));

        return true;
    }
}
