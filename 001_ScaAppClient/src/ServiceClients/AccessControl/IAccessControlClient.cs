using System.Threading.Tasks;
using ScaAppClient.ServiceClients.AccessControl.Dto;

namespace ScaAppClient.ServiceClients.AccessControl
{
    public interface IAccessControlClient
    {
        Task AuthenticateAsync(AccessControlCredentials accessControlCredentials);

        /// <summary>
        /// Returns a header name and value pair.
        /// </summary>
        Task<(string name, string value)> GetAuthorizationHeaderAsync();

        /// <summary>
        /// Returns only the token itself.
        /// </summary>
        Task<string> GetAuthorizationTokenAsync();
    }
}
