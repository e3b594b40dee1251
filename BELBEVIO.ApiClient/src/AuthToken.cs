/*
 * Holds the login or refresh response: access and refresh tokens, lifetime and token type mapped
 * from JSON keys, plus a status value.
 */
using Newtonsoft.Json;

namespace BELBEVIO.ApiClient
{
    public class AuthToken
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; }

        [JsonProperty("expires_in")]
        public int ExpirySeconds { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so Newtonsoft binds it by the property name Status, from
        /// either a number or an enum name.
        /// </summary>
        public AuthStatus Status { get; set; }
    }

    public enum AuthStatus
    {
        Ok = 0,
        Wgp = 1,
        NoReferenceNumber = 2,
        Unauthorized = 3
    }
}
