/*
 * Distinguishes HTTP from HTTPS proxies and serves as the key of the scan arguments' proxy map.
 */
namespace Peldera.SourceResolver.Infrastructure.HttpRequests
{
    public enum ProxyType
    {
        HTTP,
        HTTPS
    }
}
