using System.Collections.Generic;
using Peldera.SourceResolver.Infrastructure.HttpRequests;

namespace Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;

public interface IProxyBuilder
{
    /// <summary>
    /// The jvm flag asks for the proxy in the form JVM tools expect; addGradleProxiesParameters asks for
    /// the same -D parameters on the Gradle command line. includeProtocol false drops the "http://" prefix.
    /// </summary>
    string GetProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false, bool includeProtocol = true,
        bool addGradleProxiesParameters = false);
    string GetHttpProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false);
    string GetHttpsProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false);
}
