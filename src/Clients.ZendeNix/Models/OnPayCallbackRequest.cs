/*
 * Message sent over the websocket to subscribe to one sale's payment result.
 */
using Newtonsoft.Json;

namespace Clients.ZendeNix.Models
{
    public class OnPayCallbackRequest
    {
        [JsonProperty("sale_token")]
        public string SaleToken { get; set; }
    }
}
