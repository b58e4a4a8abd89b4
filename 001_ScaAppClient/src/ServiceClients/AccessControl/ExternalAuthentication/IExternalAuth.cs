/*
 * One implementation per login flow: ProviderType names the flow, and GetAccessToken runs it to
 * produce a token.
 */
using System.Threading.Tasks;
using ScaAppClient.ServiceClients.AccessControl.Dto;

namespace ScaAppClient.ServiceClients.AccessControl.ExternalAuthentication;

public interface IExternalAuth
{
    string ProviderType { get; }
    Task<AccessControlToken> GetAccessToken(AuthenticationProvider authProvider);
}
