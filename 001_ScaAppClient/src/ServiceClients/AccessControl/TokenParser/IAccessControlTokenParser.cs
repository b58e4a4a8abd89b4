/*
 * Turns a URL carrying token parameters into an AccessControlToken.
 */
using ScaAppClient.ServiceClients.AccessControl.Dto;

namespace ScaAppClient.ServiceClients.AccessControl.TokenParser
{
    public interface IAccessControlTokenParser
    {
        AccessControlToken ParseToken(string url);
    }
}
