/*
 * Turns proxy strings of the form type:host:port, optionally followed by @user:password, into at
 * most one Proxy per type, HTTP and HTTPS. Each string is matched against a single regex whose
 * named groups supply the parts. Any string that does not match, and any repeated type, throws
 * ArgumentException, so the first bad entry rejects the whole list. An empty collection yields an
 * empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Peldera.Infra;
using Peldera.SourceResolver.Infrastructure.HttpRequests;

namespace ScaResolver.Utils;

public static class ProxyArgumentsParser{
    
    private const string TypeKey = "type";
    
    private const string HostKey = "host";
    
    private const string PortKey = "port";
    
    private const string UsernameKey = "username";
    
    private const string PasswordKey = "password";
    
    /// <summary>
    /// The host may hold letters, digits, '-' and '.', and the port one to five digits, so values
    /// up to 99999 pass. The username cannot contain ':' or '@', while the password takes the rest
    /// of the string, including those characters. Example: "http:proxy.local:8080@user:pa:ss" gives
    /// host proxy.local, port "8080", user "user" and password "pa:ss".
    /// </summary>
    private static readonly Regex ProxyRegex = new  Regex(@$"(?<{TypeKey}>http|https)(\:)(?<{HostKey}>[0-9a-zA-Z-.]+)(\:)(?<{PortKey}>\d{{1,5}})((\@)(?<{UsernameKey}>[^:@]+)(\:)(?<{PasswordKey}>.+))?$");
    
    public static IDictionary<ProxyType, Proxy> ParseProxies(ICollection<string> proxies){
        var proxiesDictionary = new Dictionary<ProxyType, Proxy>();
        foreach (var proxyString in proxies){
            if (ProxyRegex.IsMatch(proxyString)){
                var match = ProxyRegex.Match(proxyString);
                var typeString = match.Groups[TypeKey].Value;
                var host = match.Groups[HostKey].Value;
                var port = match.Groups[PortKey].Value;
                var user = match.Groups[UsernameKey].Value;
                var password = match.Groups[PasswordKey].Value;
                var (type, proxy) = typeString.ToLower() switch{
                    "http" => (ProxyType.HTTP, new Proxy{Host = host, Port = port}),
                    "https" => (ProxyType.HTTPS, new Proxy{Host = host, Port = port}),
                    _ => throw new ArgumentException("Unable to retrieve proxy type. Please make sure you are using http and/or https as proxy types.")
                };
                // Credentials are set only when both parts are non-empty. The password is passed
                // through EnvironmentVariableOrValue before it is stored.
                if (!user.IsNullOrEmpty() && !password.IsNullOrEmpty()){
                    proxy.User = user;
                    proxy.Password = password.EnvironmentVariableOrValue();
                }
                if (proxiesDictionary.ContainsKey(type)){
                    throw new ArgumentException("Proxy type already exists. Please make sure there is only one proxy for each type (HTTP and/or HTTPS).");
                }
                proxiesDictionary[type] = proxy;
            }
            else{
                throw new ArgumentException(
                    "Unable to retrieve proxy string components.\nProxy strings should be http:HOSTNAME:PORT and/or https:HOSTNAME:PORT .\nIf the proxy needs authentication, please include it as so: http:HOSTNAME:PORT@USERNAME:PASSWORD and/or https:HOSTNAME:PORT@USERNAME:PASSWORD .");
            }
        }
        return proxiesDictionary;
    }
}
