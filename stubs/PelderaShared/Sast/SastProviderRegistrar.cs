/*
 * Stand-in for the maker's SAST correlation client library (Peldera.SastCorrelationInfra), which
 * can't be had here. The module provides the HTTP clients and the proxy provider; the resolver
 * registers ISastServerProvider (SastServerProvider) and ISastClientConfiguration itself.
 */
using System.Net;
using Autofac;
using Peldera.SastCorrelationInfra.Interfaces;
using Peldera.SastCorrelationInfra.Model;

namespace Peldera.SastCorrelationInfra;

public sealed class SastProviderRegistrar : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ClientsProvider>().As<IClientsProvider>().SingleInstance();
        builder.RegisterType<SastProxyProvider>().As<ISastProxyProvider>().SingleInstance();
    }
}

public sealed class ClientsProvider : IClientsProvider
{
    // Timeouts are applied per request by the callers.
    public HttpClient GetHttpClient(WebProxy proxy) =>
        new(new HttpClientHandler { Proxy = proxy, UseProxy = proxy != null }) { Timeout = Timeout.InfiniteTimeSpan };
}

/// <summary>
/// Runs at most ParallelScans fetches at a time, each within ScanTimeoutInMinutes; a failure (a
/// refused sign-in, an unreachable server, a timeout) is thrown to the caller.
/// </summary>
public sealed class SastProxyProvider : ISastProxyProvider
{
    private readonly ISastServerProvider _serverProvider;
    private readonly ISastClientConfiguration _configuration;
    private readonly SemaphoreSlim _parallelScans;

    public SastProxyProvider(ISastServerProvider serverProvider, ISastClientConfiguration configuration)
    {
        _serverProvider = serverProvider;
        _configuration = configuration;
        _parallelScans = new SemaphoreSlim(configuration.ParallelScans);
    }

    public async Task<string> RunSastProxyScanAsync(SastProxyScanRequest request)
    {
        await _parallelScans.WaitAsync().ConfigureAwait(false);
        try
        {
            using var scanTimeout = new CancellationTokenSource(SastServerProvider.Minutes(_configuration.ScanTimeoutInMinutes));
            return await _serverProvider.GetLatestResultsAsync(request.ServerSettings, _configuration, scanTimeout.Token).ConfigureAwait(false);
        }
        finally
        {
            _parallelScans.Release();
        }
    }
}
