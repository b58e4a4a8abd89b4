/*
 * Supplies the WebProxy that HTTP clients are routed through.
 */
using System.Net;

namespace ScaAppClient
{
    public interface IClientProxyService
    {
        WebProxy GetClientProxy();
    }
}
