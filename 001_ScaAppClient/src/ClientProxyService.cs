/*
 * Builds the outbound WebProxy from the configured proxy table, using the HTTPS entry when present
 * and the HTTP one otherwise. It returns null when neither is configured, and it logs and rethrows
 * any failure while building.
 */
using System;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using System.Net;

namespace ScaAppClient;

public class ClientProxyService : IClientProxyService
{
    private readonly IExtendedLogger _logger;
    private readonly IScaAppClientConfiguration _clientConfiguration;

    public ClientProxyService(IScaAppClientConfiguration clientConfiguration, IExtendedLogger logger)
    {
        _clientConfiguration = clientConfiguration;
        _logger = logger;
    }
        
    public WebProxy GetClientProxy()
    {
        // The proxy table must hold an HTTPS or HTTP key. A table that is null, or that has
        // neither key, means no proxy.
        if (_clientConfiguration.Proxies == null ||
            !(_clientConfiguration.Proxies.ContainsKey(ProxyType.HTTPS) ||
              _clientConfiguration.Proxies.ContainsKey(ProxyType.HTTP)))
            return null;

        try
        {
            var proxy = GetProxyVariables();

            WebProxy webProxy = new WebProxy(new Uri((proxy.Host.StartsWith("http") ? proxy.Host : "http://" + proxy.Host) + ":" + proxy.Port));
            if (!string.IsNullOrEmpty(proxy.User) && !string.IsNullOrEmpty(proxy.Password))
                webProxy.Credentials = new NetworkCredential(proxy.User, proxy.Password);
            return webProxy;
        }
        catch (Exception ex)
        {
            _logger.Error("An error occurred while configuring the proxy!", ex, (object) null);
            throw;
        }
    }
    
    private Proxy GetProxyVariables()
    {
        // Indexing the HTTP key directly is safe here because GetClientProxy has already confirmed
        // that one of the two keys exists.
        return _clientConfiguration.Proxies.TryGetValue(ProxyType.HTTPS, out var createProxy) ? createProxy : _clientConfiguration.Proxies[ProxyType.HTTP];
    }
}
