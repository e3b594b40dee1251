/*
 * Wraps the refresh token string, which is sent under the JSON key RefreshToken to the refresh
 * endpoint.
 */
using Newtonsoft.Json;

namespace BELBEVIO.ApiClient
{
    public class RefreshToken
    {
        [JsonProperty("RefreshToken")]
        public string Value { get; set; }
    }
}
