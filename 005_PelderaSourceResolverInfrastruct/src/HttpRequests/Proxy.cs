/*
 * Plain settings for one proxy; Port is text and is joined into the proxy URI as it stands.
 */
namespace Peldera.SourceResolver.Infrastructure.HttpRequests;

public sealed class Proxy
{
    public string Host { get; set; }
    public string Port { get; set; }
    public string User { get; set; }
    public string Password { get; set; }
}
