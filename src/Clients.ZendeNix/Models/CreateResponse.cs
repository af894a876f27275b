/*
 * Reply to payment creation with a QR key, the sale token used by later calls, and websocket
 * connection details.
 */
using Newtonsoft.Json;

namespace Clients.ZendeNix.Models
{
    public class CreateResponse : ResponseBase
    {
        [JsonProperty("qrKey")]
        public string QrKey { get; set; }

        [JsonProperty("sale_token")]
        public string SaleToken { get; set; }

        [JsonProperty("data_socket")]
        public SocketData DataSocket { get; set; }
    }
}
