/*
 * Holds login data for AccessControlClient in one of two forms: username, password and tenant,
 * each checked as non-blank, or an SSO provider name and tenant, which are not checked.
 */
using System.Net;
using Peldera.Infra;

namespace ScaAppClient.ServiceClients.AccessControl;

public sealed class AccessControlCredentials
{
    private readonly NetworkCredential _credentials;

    public AccessControlCredentials(
        string username,
        string password,
        string tenant)
    {
        Ensure.NotNullOrWhitespace(nameof(username), username);
        Ensure.NotNullOrWhitespace(nameof(password), password);
        Ensure.NotNullOrWhitespace(nameof(tenant), tenant);

        _credentials = new NetworkCredential(username, password);
        Tenant = tenant;
    }

    public AccessControlCredentials(
        string ssoProviderName,
        string tenant)
    {
        SsoProviderName = ssoProviderName;
        Tenant = tenant;
    }

    /// <summary>
    /// Only credentials from the first constructor have _credentials set, so reading these on SSO
    /// credentials throws a NullReferenceException.
    /// </summary>
    public string Username => _credentials.UserName;
    public string Password => _credentials.Password;

    public string SsoProviderName { get; }

    public string Tenant { get; }
}
