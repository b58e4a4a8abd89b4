/*
 * Builds a WebProxy from the proxy settings of the current scan, preferring the HTTPS entry over
 * HTTP; with neither entry configured no proxy is returned.
 */
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.Logging.Abstractions.Interfaces;
using System;
using System.Net;

namespace Peldera.SourceResolver.Infrastructure.HttpRequests;

public sealed class ClientProxyService : IClientProxyService
{
    private readonly IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;

    public ClientProxyService(IScanArgumentsProvider scanArgumentsProvider, IExtendedLogger logger)
    {
        // The scan arguments object is fetched once here, so a provider that later returns a
        // different one is not consulted.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _logger = logger;
    }

    public WebProxy GetClientProxy()
    {
        if (_scanArguments?.Proxies is null || !_scanArguments.Proxies.ContainsKey(ProxyType.HTTP) &&
            !_scanArguments.Proxies.ContainsKey(ProxyType.HTTPS))
            return null;

        try
        {
            var proxy = GetProxyVariables();
            var webProxy =
                new WebProxy(
                    new Uri((proxy.Host.StartsWith("http") ? proxy.Host : "http://" + proxy.Host) + ":" + proxy.Port));

            if (!string.IsNullOrEmpty(proxy.User) && !string.IsNullOrEmpty(proxy.Password))
            {
                webProxy.Credentials = new NetworkCredential(proxy.User, proxy.Password);
            }

            return webProxy;
        }

        catch (Exception e)
        {
            _logger.Warning("An error occurred while configuring the proxy!", e);
            throw;
        }
    }

    public Proxy GetProxyVariables()
    {
        return _scanArguments.Proxies.ContainsKey(ProxyType.HTTPS)
            ? _scanArguments.Proxies[ProxyType.HTTPS]
            : _scanArguments.Proxies[ProxyType.HTTP];
    }
}
