/*
 * A point of sale from the service. The JSON keys name, key and active fill PosName, PosKey and
 * IsEnabled.
 */
using Newtonsoft.Json;

namespace Clients.ZendeNix.Models
{
    public class PosData
    {
        [JsonProperty("name")]
        public string PosName { get; set; }
        [JsonProperty("key")]
        public string PosKey { get; set; }
        [JsonProperty("active")]
        public bool IsEnabled { get; set; }
    }
}
