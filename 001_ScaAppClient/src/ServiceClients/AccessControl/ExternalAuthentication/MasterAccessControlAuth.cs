/*
 * Obtains an access token by driving a visible Chromium window through the tenant and provider
 * login screens. GetAccessToken launches the browser and runs Authenticate. It passes the final
 * page URL to the token parser, then adds the refresh URL and cookies that a request interceptor
 * captured on the authorize callback. Any failure is logged and rethrown as
 * AuthenticationFailedException, and the browser is closed in the finally block.
 */
using Peldera.Logging.Abstractions.Interfaces;
using PuppeteerSharp;
using ScaAppClient.Exceptions;
using ScaAppClient.ServiceClients.AccessControl.Dto;
using ScaAppClient.ServiceClients.AccessControl.TokenParser;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ScaAppClient.ServiceClients.AccessControl.ExternalAuthentication
{
    public class MasterAccessControlAuth : IExternalAuth
    {
        public string ProviderType => "MasterAccessControl";

        private readonly IScaAppClientConfiguration _clientConfiguration;
        private readonly IAccessControlTokenParser _accessControlTokenParser;
        private readonly IExtendedLogger _logger;

        public MasterAccessControlAuth(
            IScaAppClientConfiguration clientConfiguration,
            IAccessControlTokenParser accessControlTokenParser,
            IExtendedLogger logger)
        {
            _clientConfiguration = clientConfiguration;
            _accessControlTokenParser = accessControlTokenParser;
            _logger = logger;
        }

        public async Task<AccessControlToken> GetAccessToken(AuthenticationProvider authProvider)
        {
            IBrowser browser = null;
            try
            {
                browser = await LaunchBrowser();
                
                // 300000 ms gives each selector wait five minutes. That includes the wait for
                // #app, which spans the whole external login in the window.
                var waitForOptions = new WaitForSelectorOptions { Timeout = 300000 };
                var authenticationInfo = await Authenticate(browser, waitForOptions);
                // The parser throws if the URL lacks the token parameters, and the catch below
                // wraps that.
                var accessControlToken = _accessControlTokenParser.ParseToken(authenticationInfo.UrlWithToken);
                accessControlToken.RefreshTokenUrl = authenticationInfo.RefreshTokenUrl;
                accessControlToken.Cookies = ParseCookies(authenticationInfo.Cookies);
                return accessControlToken;
            }
            catch (Exception e)
            {
                _logger.Error("An error occurred while processing the authentication request in the browser.", e);
                // The inner message is repeated after the fixed sentence of
                // AuthenticationFailedException.
                throw new AuthenticationFailedException(e.Message, e);
            }
            finally
            {
                // The browser is closed on both success and failure, whenever launch got as far as
                // returning it.
                if (browser != null)
                    await browser.CloseAsync();
            }
        }

        /// <summary>
        /// Turns a Cookie header such as "a=1; b=2" into {a: "1", b: "2"}, trimming names and
        /// values.
        /// </summary>
        private Dictionary<string, string> ParseCookies(string authenticationCookies)
        {
            var cookies = new Dictionary<string, string>();
            // If the callback was never intercepted, the input is empty. Split then yields one
            // empty entry, which logs a warning and returns an empty dictionary.
            var cookiesRaw = authenticationCookies.Split(";");
            foreach (var cookieRaw in cookiesRaw)
            {
                var cookie = cookieRaw.Split("=");
                // A value containing '=' is skipped with a warning. For example, "t=abc==" splits
                // into four parts.
                if (cookie.Length != 2)
                {
                    _logger.Warning($"Could not parse cookie: {cookie[0].Trim()}");
                    continue;
                }
                // A repeated cookie name makes Add throw. GetAccessToken then turns that into
                // AuthenticationFailedException.
                cookies.Add(cookie[0].Trim(), cookie[1].Trim());
            }

            return cookies;
        }

        /// <summary>
        /// Uses the browser's first existing tab. Each WaitForSelectorAsync throws if its element
        /// does not appear within the timeout.
        /// </summary>
        private async Task<AuthenticationInfo> Authenticate(IBrowser browser, WaitForSelectorOptions waitForOptions)
        {
            var pages = await browser.PagesAsync();
            var page = pages.First();

            // Navigate to MasterAccessControl
            await page.GoToAsync(_clientConfiguration.ScaAppUrl);

            // Enter the tenant
            var txtTenantElement = await page.WaitForSelectorAsync("#txtTenant", waitForOptions);
            await txtTenantElement.TypeAsync(_clientConfiguration.Account);

            // Click continue button to get to the login page
            var btnTenantElement = await page.WaitForSelectorAsync("#btnLoginSubmit", waitForOptions);
            await btnTenantElement.ClickAsync();

            // Wait for the login page to load and choose the external login provider
            var externalLoginButton = await page.WaitForSelectorAsync("button[name='providerid']", waitForOptions);
            await externalLoginButton.ClickAsync();

            // Both start empty, so AuthenticationInfo holds empty strings rather than null when no
            // callback is seen.
            var cookies = string.Empty;
            var tokenRefreshUrl = string.Empty;
            // Interception starts only after the provider button is clicked, so earlier requests
            // are not inspected. While it is on, every request stays paused until ContinueAsync is
            // called on it.
            await page.SetRequestInterceptionAsync(true);
            // The handler writes into the captured locals. They are read once #app appears.
            page.Request += async (_, e) =>
            {
                // Only the authorize callback on the configured authentication server is recorded.
                // If it occurs more than once, the last one wins.
                if (e.Request.Url.Contains(_clientConfiguration.AuthenticationServerUrl) &&
                    e.Request.Url.Contains("identity/connect/authorize/callback?"))
                {
                    cookies = e.Request.Headers["cookie"];
                    tokenRefreshUrl = e.Request.Url;
                }
                await e.Request.ContinueAsync();
            };

            // Authenticate
            await page.WaitForSelectorAsync("#app", waitForOptions);
            // Once #app has loaded, the page URL is expected to carry the token parameters that
            // the parser matches.
            var urlWithToken = page.Url;
            return new AuthenticationInfo
            {
                UrlWithToken = urlWithToken,
                RefreshTokenUrl = tokenRefreshUrl,
                Cookies = cookies
            };
        }

        private async Task<IBrowser> LaunchBrowser()
        {
            // A browser named by PUPPETEER_EXECUTABLE_PATH (Puppeteer's convention) is used as installed, without a download.
            var executablePath = Environment.GetEnvironmentVariable("PUPPETEER_EXECUTABLE_PATH");
            if (!string.IsNullOrEmpty(executablePath))
            {
                _logger.Info($"Using browser: {executablePath}");
                return await Puppeteer.LaunchAsync(new LaunchOptions
                {
                    Headless = false,
                    ExecutablePath = executablePath,
                    // Chromium refuses to start as root with its sandbox on.
                    Args = Environment.UserName == "root" ? new[] { "--no-sandbox" } : Array.Empty<string>()
                });
            }

            // Without the environment variable, a fixed Chromium revision is fetched into
            // .local-chromium under the user profile.
            var downloadPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local-chromium");
            _logger.Info($"Downloading browser to: {downloadPath}");

            var options = new BrowserFetcherOptions {Path = downloadPath};
            var browserFetcher = new BrowserFetcher(options);

            // GetExecutablePath must receive the same revision string as DownloadAsync to find the
            // downloaded binary.
            await browserFetcher.DownloadAsync("1069273");
            return await Puppeteer.LaunchAsync(new LaunchOptions
            {
                Headless = false,
                ExecutablePath = browserFetcher.GetExecutablePath("1069273")
            });
        }

        /// <summary>
        /// Carries the three values captured in Authenticate back to GetAccessToken. The init-only
        /// setters fix them once built.
        /// </summary>
        private class AuthenticationInfo
        {
            public string UrlWithToken { get; init; }
            public string RefreshTokenUrl { get; init; }
            public string Cookies { get; init; }
        }
    }
}
