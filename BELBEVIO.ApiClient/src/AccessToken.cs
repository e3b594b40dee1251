/*
 * Holds one token string, read from the JSON key accessToken, as returned by the web timeline
 * token request.
 */
using Newtonsoft.Json;

namespace BELBEVIO.ApiClient
{
    public class AccessToken
    {
        [JsonProperty("accessToken")]
        public string Value { get; set; }
    }
}
