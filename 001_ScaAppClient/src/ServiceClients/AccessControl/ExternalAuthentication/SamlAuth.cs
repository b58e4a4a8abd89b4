/*
 * Runs a SAML login in three steps. It asks the authentication server for an external-login
 * redirect and opens it in the system browser. It then waits on a local HTTP listener for the
 * browser to post back the token location. CreateExternalLogin builds an authorize callback URL
 * with a fresh state and nonce, keeps the state in a field, and posts it with the provider id.
 * OpenBrowser serves a bundled page on non-POST requests and accepts only a posted location
 * containing that state.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestClient = RestSharp.RestClient;
using ScaAppClient.Exceptions;
using ScaAppClient.ServiceClients.AccessControl.Dto;
using ScaAppClient.ServiceClients.AccessControl.TokenParser;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace ScaAppClient.ServiceClients.AccessControl.ExternalAuthentication
{
    public class SamlAuth : IExternalAuth
    {
        public string ProviderType => "SAML";

        private const string ExternalLogin = "identity/externalLogin";

        private readonly IScaAppClientConfiguration _clientConfiguration;
        private readonly IAccessControlTokenParser _accessControlTokenParser;
        private readonly IExtendedLogger _logger;
        private readonly RestClient _restClient;
        /// <summary>
        /// Shared by CreateExternalLogin and HandleRequest. A second login on the same instance
        /// replaces it, so later posts carrying the first state are ignored.
        /// </summary>
        private string _state;

        /// <summary>
        /// Fixed port 8084. HttpListener.Start throws if another process already holds this prefix,
        /// and the login then fails.
        /// </summary>
        private string LocalServer => "http://localhost:8084/";

        public SamlAuth(
            IScaAppClientConfiguration clientConfiguration,
            IClientProxyService clientProxyService,
            IAccessControlTokenParser accessControlTokenParser,
            IExtendedLogger logger)
        {
            _clientConfiguration = clientConfiguration;
            _accessControlTokenParser = accessControlTokenParser;
            _logger = logger;

            // A proxy is attached only when the map has an HTTP or HTTPS entry. A null map keeps
            // the client's default.
            _restClient = new RestClient(clientConfiguration.AuthenticationServerUrl);
            if (clientConfiguration.Proxies != null && (
                    clientConfiguration.Proxies.ContainsKey(ProxyType.HTTP) ||
                    clientConfiguration.Proxies.ContainsKey(ProxyType.HTTPS)))
            {
                _restClient.Proxy = clientProxyService.GetClientProxy();
            }
            _restClient.AddDefaultHeader("content-type", "application/x-www-form-urlencoded");
        }

        public async Task<AccessControlToken> GetAccessToken(AuthenticationProvider authProvider)
        {
            var loginUri = await CreateExternalLogin(authProvider);
            return OpenBrowser(loginUri);
        }

        private async Task<string> CreateExternalLogin(AuthenticationProvider authProvider)
        {
            // The part after '#' is never sent to the listener. The browser's request for this
            // address is therefore answered as a plain GET with the bundled page.
            var responseUrl = LocalServer + "#/successLogin?";
            // The state is stored before the request so HandleRequest can match it later. Format
            // "N" gives 32 hex digits without hyphens.
            var state = Guid.NewGuid().ToString("N");
            _state = state;
            var nonce = Guid.NewGuid().ToString("N");
            // The callback URL is concatenated without encoding and then sent whole as the
            // redirectUrl form field.
            var redirectUrl = $"{_clientConfiguration.AuthenticationServerUrl}/identity/connect/authorize/callback?client_id=ScaApp" +
                              $"&redirect_uri={responseUrl}&response_type=id_token+token" +
                              "&scope=openid+profile+email+sca_api+tenant+sca-permissions+sast-permissions&state=" +
                              state + "&nonce=" + nonce;

            var request = new RestRequest(ExternalLogin, Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddParameter("redirectUrl", redirectUrl, "application/x-www-form-urlencoded", ParameterType.GetOrPost);
            request.AddParameter("providerid", authProvider.Id, "application/x-www-form-urlencoded", ParameterType.GetOrPost);

            // ExecuteAsync reports HTTP errors through the response instead of throwing. The final
            // ResponseUri after redirects is the address the browser opens.
            var response = await _restClient.ExecuteAsync(request);
            if (!response.IsSuccessful || response.ResponseUri == null)
            {
                // When RestSharp recorded no exception, a new one carrying the status code is
                // wrapped, so there is always an inner cause.
                throw new AuthenticationFailedException(response.ErrorException ?? new Exception($"External login request failed with status {response.StatusCode}."));
            }
            return response.ResponseUri.ToString();
        }

        /// <summary>
        /// Blocks the calling thread, because GetContext waits synchronously for each request. It
        /// has no timeout and loops until a request yields a token.
        /// </summary>
        private AccessControlToken OpenBrowser(string url)
        {
            AccessControlToken accessControlToken = null;
            HttpListener http = null;

            try
            {
                http = new HttpListener();
                http.Prefixes.Add(LocalServer);
                http.Start();

                // With UseShellExecute and the URL as FileName, the operating system opens the URL
                // in the default browser.
                Process.Start(new ProcessStartInfo { UseShellExecute = true, Arguments = url, FileName = url });

                // Requests that yield no token, such as the page fetch or a post with another
                // state, are answered, and listening continues.
                while (accessControlToken == null)
                {
                    var context = http.GetContext();
                    accessControlToken = HandleRequest(context);
                }
            }
            catch (Exception e)
            {
                _logger.Error("An error occurred while processing the authentication request in the browser.", e);
                throw new AuthenticationFailedException(e);
            }
            finally
            {
                // Closing the listener releases the port on both success and failure.
                http?.Close();
            }

            return accessControlToken;
        }

        private static string SamlHtml()
        {
            // The name must match the embedded resource. If none is found, the stream is null and
            // constructing the StreamReader throws.
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ScaAppClient.ServiceClients.AccessControl.Resources.Comeback.html");
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Returns a token only for a POST whose JSON body has a string "location" containing
        /// "state=&lt;current state&gt;". Every other request returns null.
        /// </summary>
        private AccessControlToken HandleRequest(HttpListenerContext context)
        {
            var sw = new StreamWriter(context.Response.OutputStream);
            if (context.Request.HttpMethod == "POST")
            {
                var rawResponse = GetRequestPostData(context.Request);
                // An empty or non-JSON body makes parsing throw. That ends the whole login with
                // AuthenticationFailedException.
                var responseObject = JObject.Parse(rawResponse);
                if (responseObject.TryGetValue("location", out var location) && location.Type == JTokenType.String &&
                    _state != null && location.ToString().Contains("state=" + _state))
                {
                    return _accessControlTokenParser.ParseToken(location.ToString());
                }
            }
            else
            {
                // Any non-POST request receives the bundled page.
                sw.Write(SamlHtml());
            }

            // Closing the writer flushes the page into the output stream before the response is
            // completed.
            sw.Close();
            context.Response.Close();

            return null;
        }

        /// <summary>
        /// Reads the body with the encoding the request declares, or returns null when there is no
        /// body.
        /// </summary>
        private static string GetRequestPostData(HttpListenerRequest request)
        {
            if (!request.HasEntityBody)
            {
                return null;
            }
            using Stream stream = request.InputStream;
            using StreamReader reader = new StreamReader(stream, request.ContentEncoding);
            return reader.ReadToEnd();
        }
    }
}
