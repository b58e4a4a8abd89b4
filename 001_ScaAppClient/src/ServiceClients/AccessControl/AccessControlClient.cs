/*
 * Obtains and keeps an OAuth bearer token for the SCA API. It gets the token either by a
 * resource-owner password grant against the authentication server or from an external SSO module
 * chosen from the tenant's provider list. AuthenticateAsync must run first, because it stores the
 * credentials and the token that GetAuthorizationHeaderAsync and GetAuthorizationTokenAsync later
 * read. When the stored token is no longer active, those getters refresh it through the token's
 * refresh URL and cookies. If that refresh is impossible or fails, they re-authenticate fully with
 * the stored credentials. All requests go through the one RestClient built in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using ScaAppClient.Exceptions;
using ScaAppClient.ServiceClients.AccessControl.Dto;
using ScaAppClient.ServiceClients.AccessControl.ExternalAuthentication;
using ScaAppClient.ServiceClients.AccessControl.TokenParser;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;

namespace ScaAppClient.ServiceClients.AccessControl;

public sealed class AccessControlClient : IAccessControlClient
{
    private readonly IRestClient _restClient;
    /// <summary>
    /// External SSO modules; AuthenticateThroughSso uses the first one whose ProviderType matches
    /// the chosen provider, ignoring case.
    /// </summary>
    private readonly IEnumerable<IExternalAuth> _accessControlAuths;
    private readonly IAccessControlTokenParser _tokenParser;
    private readonly IExtendedLogger _logger;

    private const string TokenEndpointPath = "identity/connect/token";
    private const string AuthenticationProviders = "authenticationproviders/{0}";

    private const string ClientId = "sca_resource_owner";
    private const string OAuthScope = "sca_api";

    /// <summary>
    /// Current token and the credentials it came from. Both are replaced on each authentication and
    /// shared by every caller of this instance.
    /// </summary>
    private AccessControlToken _accessControlToken;
    private AccessControlCredentials _accessControlCredentials;

    public AccessControlClient(
        IEnumerable<IExternalAuth> accessControlAuths,
        IScaAppClientConfiguration clientConfiguration,
        IClientProxyService clientProxyService,
        IAccessControlTokenParser tokenParser,
        IExtendedLogger logger)
    {
        _restClient = new RestClient(clientConfiguration.AuthenticationServerUrl);
        
        // The proxy is attached only when the configuration lists an HTTP or HTTPS proxy; other
        // proxy types leave the client without one.
        if (clientConfiguration.Proxies != null)
        {
            if (clientConfiguration.Proxies.ContainsKey(Peldera.SourceResolver.Infrastructure.HttpRequests.ProxyType.HTTP) ||
            clientConfiguration.Proxies.ContainsKey(Peldera.SourceResolver.Infrastructure.HttpRequests.ProxyType.HTTPS))
            {
                _restClient.Proxy = clientProxyService.GetClientProxy();
            }
        }
        
        // Every request from this client carries a form-urlencoded content type, matching the form
        // parameters the token request sends.
        _restClient.AddDefaultHeader("content-type", "application/x-www-form-urlencoded");
        _accessControlAuths = accessControlAuths;
        _tokenParser = tokenParser;
        _logger = logger;
    }

    public async Task AuthenticateAsync(AccessControlCredentials accessControlCredentials)
    {
        Ensure.NotNull(nameof(accessControlCredentials), accessControlCredentials);
        // Stored before either branch so that later refreshes can re-authenticate the same way.
        _accessControlCredentials = accessControlCredentials;

        // An empty provider name selects the password grant; any other name goes through the
        // tenant's provider list.
        if (_accessControlCredentials.SsoProviderName.IsNullOrEmpty())
        {
            await AuthenticateResourceOwnerAsync();
        }
        else
        {
            await AuthenticateThroughSso();
        }
    }

    public async Task<(string name, string value)> GetAuthorizationHeaderAsync()
    {
        // Relies on AuthenticateAsync having set the token; an inactive token is refreshed before
        // the header is built.
        if (_accessControlToken.IsActive())
        {
            return GenerateTokenAuthorizationHeader();
        }

        await RefreshTokenAsync();
        return GenerateTokenAuthorizationHeader();
    }

    public async Task<string> GetAuthorizationTokenAsync()
    {
        if (_accessControlToken.IsActive())
        {
            return _accessControlToken.AccessToken;
        }

        await RefreshTokenAsync();
        return _accessControlToken.AccessToken;
    }

    private async Task AuthenticateResourceOwnerAsync()
    {
        var resourceOwnerRequest =
            CreateResourceOwnerGrantRequest(_accessControlCredentials.Username,
                _accessControlCredentials.Password, _accessControlCredentials.Tenant);

        var response = await _restClient.ExecuteAsync(resourceOwnerRequest);

        // A non-success status stops here with the status code, and the body is not parsed.
        if (!response.IsSuccessful)
        {
            throw new AuthenticationFailedException(response.StatusCode);
        }
            
        var accessControlToken = JsonConvert.DeserializeObject<AccessControlToken>(response.Content);

        // The token type must be exactly "Bearer" (case-sensitive) and the access token must not
        // be blank; otherwise the raw body is reported.
        if (string.IsNullOrWhiteSpace(accessControlToken.AccessToken) ||
            accessControlToken.TokenType != "Bearer")
        {
            throw new UnexpectedAuthenticationResponseException(response.Content);
        }

        // Assigned only after validation, so a rejected response leaves the previous token in
        // place.
        _accessControlToken = accessControlToken;
    }

    private async Task RefreshTokenAsync()
    {
        // Without a refresh URL or any cookies there is nothing to refresh with. The stored
        // credentials are used again through AuthenticateAsync, which picks the password or SSO
        // path as before.
        if (string.IsNullOrWhiteSpace(_accessControlToken.RefreshTokenUrl) || !_accessControlToken.Cookies.Any())
        {
            await AuthenticateAsync(_accessControlCredentials);
            return;
        }

        try
        {
            _logger.Debug("Trying to refresh authentication token automatically");
            // The refresh request carries the token's cookies and is sent on the shared client.
            var request = new RestRequest(_accessControlToken.RefreshTokenUrl);
                
            foreach (var cookiePair in _accessControlToken.Cookies)
            {
                request.AddCookie(cookiePair.Key, cookiePair.Value);
            }

            var response = await _restClient.ExecuteAsync(request);

            if (response.IsSuccessful)
            {
                // On success the new token is read from the final response URI by the token
                // parser, not from the body.
                _accessControlToken = _tokenParser.ParseToken(response.ResponseUri.ToString());
                return;
            }
                
            _logger.Warning("Could not refresh authentication token automatically");

            // A failed refresh falls back to full authentication, and so does any exception below,
            // after it is logged.
            await AuthenticateAsync(_accessControlCredentials);
        }
        catch (System.Exception)
        {
            _logger.Error("An exception occured while refreshing authentication token");
                
            await AuthenticateAsync(_accessControlCredentials);
        }
    }

    private static IRestRequest CreateResourceOwnerGrantRequest(string username, string password, string tenant)
    {
        var tokenRequest = new RestRequest(TokenEndpointPath, Method.POST);
        tokenRequest.AddParameter("grant_type", "password");
        tokenRequest.AddParameter("scope", OAuthScope);
        tokenRequest.AddParameter("client_id", ClientId);
        tokenRequest.AddParameter("username", username);
        tokenRequest.AddParameter("password", password);
        // The tenant travels in acr_values; for example, tenant "acme" gives "Tenant:acme".
        tokenRequest.AddParameter("acr_values", $"Tenant:{tenant}");

        return tokenRequest;
    }

    private (string name, string value) GenerateTokenAuthorizationHeader()
    {
        // For token "abc" this yields ("Authorization", "Bearer abc").
        return ("Authorization", $"Bearer {_accessControlToken.AccessToken}");
    }

    private async Task AuthenticateThroughSso()
    {
        try
        {
            var authProviders = await GetAuthenticationProviders();

            // The provider must be active, external and match the configured name ignoring case;
            // the first such entry wins.
            var authProvider = authProviders.FirstOrDefault(a => a.Active &&
                                                                 a.IsExternal &&
                                                                 a.Name.Equals(_accessControlCredentials.SsoProviderName, StringComparison.InvariantCultureIgnoreCase));
            if (authProvider == null)
            {
                throw new AuthenticationFailedException("SSO provider not found!");
            }

            var authModule = _accessControlAuths.FirstOrDefault(x => x.ProviderType.Equals(authProvider.ProviderType, StringComparison.InvariantCultureIgnoreCase));
            
            if (authModule == null)
            {
                throw new SsoNotSupportedException(_accessControlCredentials.SsoProviderName, authProvider.ProviderType);
            }

            // The module's token replaces the stored one without the Bearer checks applied to the
            // password grant.
            var accessToken = await authModule.GetAccessToken(authProvider);
            _accessControlToken = accessToken;
        }
        catch (AuthenticationFailedException)
        {
            throw;
        }
        catch (SsoNotSupportedException)
        {
            throw;
        }
        catch (System.Exception exception)
        {
            _logger.Error("An error occurred while authentication through sso.", exception);
            throw new AuthenticationFailedException(exception);
        }
    }

    private async Task<List<AuthenticationProvider>> GetAuthenticationProviders()
    {
        // The tenant fills the path; for example, tenant "acme" requests
        // "authenticationproviders/acme".
        var request = new RestRequest(string.Format(AuthenticationProviders, _accessControlCredentials.Tenant), Method.GET);

        var response = await _restClient.ExecuteAsync(request);

        if (!response.IsSuccessful)
        {
            throw new AuthenticationFailedException(response.StatusCode);
        }

        var providers = JsonConvert.DeserializeObject<List<AuthenticationProvider>>(response.Content);

        return providers;
    }
}
