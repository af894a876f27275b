/*
 * Websocket message carrying a sale's payment outcome, with the same fields as the status check
 * reply but without code and error.
 */
using Newtonsoft.Json;

namespace Clients.ZendeNix.Models
{
    public class OnPayCallbackResponce
    {
        [JsonProperty("sale_token")]
        public string SaleToken { get; set; }

        [JsonProperty("result")]
        public bool? Result { get; set; }

        [JsonProperty("status")]
        public short Status { get; set; }

        [JsonProperty("data_pay")]
        public DataPay DataPay { get; set; }
    }
}
