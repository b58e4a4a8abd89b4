/*
 * Checks the proxy text ProxyBuilder builds from a map of proxy type to host, port and optional
 * credentials. Both holds an HTTP proxy without credentials and an HTTPS proxy with them, and each
 * test reads a different output form from that map.
 */
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Xunit;
using ProxyBuilderImpl = Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder.ProxyBuilder;

namespace Security.Tests.PackageManagersDomain;

/// <summary>
/// ProxyBuilder: the proxy string handed to package-manager commands.
/// </summary>
public sealed class ProxyBuilderTests
{
    private readonly ProxyBuilderImpl _builder = new();

    private static readonly Dictionary<ProxyType, Proxy> Both = new()
    {
        [ProxyType.HTTP] = new Proxy { Host = "plain", Port = "80" },
        [ProxyType.HTTPS] = new Proxy { Host = "secure", Port = "443", User = "u", Password = "p" }
    };

    [Fact]
    public void GetProxy_PrefersHttps_WithCredentials()
    {
        Assert.Equal("http://u:p@secure:443", _builder.GetProxy(Both));
    }

    [Fact]
    public void GetProxy_FallsBackToHttp_AndIsEmptyWithoutProxies()
    {
        var httpOnly = new Dictionary<ProxyType, Proxy> { [ProxyType.HTTP] = Both[ProxyType.HTTP] };

        Assert.Equal("http://plain:80", _builder.GetProxy(httpOnly));
        Assert.Equal(string.Empty, _builder.GetProxy(new Dictionary<ProxyType, Proxy>()));
        // The HTTPS-only getter does not fall back to the HTTP entry and gives an empty string
        // instead.
        Assert.Equal(string.Empty, _builder.GetHttpsProxy(httpOnly));
    }

    [Fact]
    public void GetProxy_JvmAndGradleForms_AreJvmFlags()
    {
        const string flags = "-Dhttps.proxyHost=secure -Dhttps.proxyPort=443 -Dhttps.proxyUser=u -Dhttps.proxyPassword=p";

        // The positional true and the named Gradle flag give the same JVM system properties, built
        // from the HTTPS entry.
        Assert.Equal(flags, _builder.GetProxy(Both, true));
        Assert.Equal(flags, _builder.GetProxy(Both, addGradleProxiesParameters: true));
    }

    [Fact]
    public void GetProxy_WithoutProtocol_DropsOnlyTheScheme()
    {
        Assert.Equal("u:p@secure:443", _builder.GetProxy(Both, includeProtocol: false));
        // The HTTP getter picks the HTTP entry even when an HTTPS one is present.
        Assert.Equal("http://plain:80", _builder.GetHttpProxy(Both));
    }
}
