/*
 * Token model read from a token response. The lifetime is stored as an absolute UTC expiry, so
 * ExpiresIn counts down over time.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ScaAppClient.ServiceClients.AccessControl.Dto
{
    public sealed class AccessControlToken
    {
        private DateTime _expirationDate;

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonIgnore]
        public string RefreshTokenUrl { get; set; } = string.Empty;

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public double ExpiresIn
        {
            // Setting 3600 stores now plus one hour. Reading it later returns the seconds
            // remaining, which turn negative after expiry.
            get => (_expirationDate - DateTime.UtcNow).TotalSeconds;
            set => _expirationDate = DateTime.UtcNow + TimeSpan.FromSeconds(value);
        }

        [JsonIgnore]
        public Dictionary<string, string> Cookies { get; set; } = new();

        /// <summary>
        /// A token whose ExpiresIn was never set keeps a DateTime.MinValue expiry, so it is
        /// inactive.
        /// </summary>
        public bool IsActive() => ExpiresIn > 0;
    }
}
