/*
 * Converts a callback URL into an AccessControlToken with a single regex. Only access_token,
 * token_type and expires_in are copied into the result.
 */
using ScaAppClient.ServiceClients.AccessControl.Dto;
using System.Linq;
using System.Security.Authentication;
using System.Text.RegularExpressions;

namespace ScaAppClient.ServiceClients.AccessControl.TokenParser
{
    public class AccessControlTokenParser : IAccessControlTokenParser
    {
        /// <summary>
        /// The parameters must appear in exactly this order. For
        /// "...id_token=a&amp;access_token=b&amp;token_type=Bearer&amp;expires_in=3600&amp;scope=x&amp;state=y&amp;session_state=z",
        /// the groups give b, Bearer and 3600.
        /// </summary>
        private readonly Regex _tokenRegex = new(
            "id_token=(?<token>.*)&access_token=(?<access_token>.*)&token_type=(?<token_type>.*)&expires_in=(?<expires_in>.*)&scope(?<scope>.*)&state(?<state>.*)&session_state(?<session_state>.*)",
            RegexOptions.Compiled);

        public AccessControlToken ParseToken(string url)
        {
            // With no match, FirstOrDefault returns null and the method throws
            // AuthenticationException.
            var match = _tokenRegex.Matches(url).FirstOrDefault();
            if (match != null && match.Success)
            {
                // double.Parse uses the current culture and throws FormatException if expires_in
                // is not numeric.
                return new AccessControlToken
                {
                    AccessToken = match.Groups["access_token"].Value,
                    ExpiresIn = double.Parse(match.Groups["expires_in"].Value),
                    TokenType = match.Groups["token_type"].Value,
                };
            }
            throw new AuthenticationException($"Could not parse token from url: {url}");
        }
    }
}
