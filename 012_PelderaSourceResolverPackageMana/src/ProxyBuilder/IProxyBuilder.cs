using System.Collections.Generic;
using Peldera.SourceResolver.Infrastructure.HttpRequests;

namespace Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;

public interface IProxyBuilder
{
    /// <summary>
    /// The jvm flag asks for the proxy in the form JVM tools expect.
    /// </summary>
    string GetProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false);
    string GetHttpProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false);
    string GetHttpsProxy(IDictionary<ProxyType, Proxy> proxies, bool jvm = false);
}
