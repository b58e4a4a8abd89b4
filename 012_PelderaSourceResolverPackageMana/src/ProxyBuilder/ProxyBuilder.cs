using Peldera.Infra;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using System.Collections.Generic;

namespace Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;

public sealed class ProxyBuilder : IProxyBuilder
{
    private const string UrlProtocol = "http://";
    private const string UrlProxy = "http://{0}:{1}";
    private const string UrlProxyWithAuth = "http://{0}:{1}@{2}:{3}";
    private const string JvmFlagsProxy = "-Dhttps.proxyHost={0} -Dhttps.proxyPort={1}";
    private const string JvmFlagsProxyWithAuth =
        "-Dhttps.proxyHost={0} -Dhttps.proxyPort={1} -Dhttps.proxyUser={2} -Dhttps.proxyPassword={3}";

    public string GetProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false, bool includeProtocol = true,
        bool addGradleProxiesParameters = false)
    {
        if (proxies.IsNullOrEmpty())
        {
            return string.Empty;
        }

        var proxyData = GetDefaultProxyData(proxies);
        // Asking for Gradle parameters selects the JVM flag format, the same as setting jvm.
        var proxy = GetProxy(proxyData, jvm || addGradleProxiesParameters);
        return includeProtocol || !proxy.StartsWith(UrlProtocol) ? proxy : proxy[UrlProtocol.Length..];
    }

    public string GetHttpsProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false)
    {
        if (proxies.IsNullOrEmpty())
        {
            return string.Empty;
        }

        proxies.TryGetValue(ProxyType.HTTPS, out var proxyData);
        return GetProxy(proxyData, jvm);
    }

    public string GetHttpProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false)
    {
        if (proxies.IsNullOrEmpty())
        {
            return string.Empty;
        }

        proxies.TryGetValue(ProxyType.HTTP, out var proxyData);
        return GetProxy(proxyData, jvm);
    }

    private static string GetProxy(Proxy? proxyData, bool jvm = false)
    {
        if (proxyData == null)
        {
            return string.Empty;
        }

        var proxyUrl = jvm ? BuildProxyJvmFlags(proxyData) : BuildProxyUrl(proxyData);
        if (string.IsNullOrEmpty(proxyUrl))
        {
            return string.Empty;
        }

        return proxyUrl;
    }

    /// <summary>
    /// Falls back to HTTP when no HTTPS entry exists; null, when neither is present, becomes an
    /// empty string in GetProxy.
    /// </summary>
    private static Proxy? GetDefaultProxyData(IDictionary<ProxyType, Proxy> proxies)
    {
        if (proxies.TryGetValue(ProxyType.HTTPS, out var proxy))
        {
            return proxy;
        }

        return proxies.TryGetValue(ProxyType.HTTP, out var foundProxy) ? foundProxy : null;
    }

    private static string BuildProxyUrl(Proxy proxyData)
    {
        return string.IsNullOrEmpty(proxyData.User) || string.IsNullOrEmpty(proxyData.Password)
            ? string.Format(UrlProxy, proxyData.Host, proxyData.Port)
            : string.Format(UrlProxyWithAuth, proxyData.User, proxyData.Password, proxyData.Host, proxyData.Port);
    }

    private static string BuildProxyJvmFlags(Proxy proxyData)
    {
        return string.IsNullOrEmpty(proxyData.User) || string.IsNullOrEmpty(proxyData.Password)
            ? string.Format(JvmFlagsProxy, proxyData.Host, proxyData.Port)
            : string.Format(JvmFlagsProxyWithAuth, proxyData.Host, proxyData.Port, proxyData.User, proxyData.Password);
    }
}
