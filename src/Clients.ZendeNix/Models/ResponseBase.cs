/*
 * Fields shared by every response. The error code is read from the capitalized key CodeError,
 * unlike the lower-case keys used elsewhere.
 */
using Clients.ZendeNix.Enums;
using Newtonsoft.Json;

namespace Clients.ZendeNix.Models
{
    public class ResponseBase
    {
        [JsonProperty("code")]
        public ResponseCode Code { get; set; }

        [JsonProperty("CodeError")]
        public ResponseCodeError CodeError { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
