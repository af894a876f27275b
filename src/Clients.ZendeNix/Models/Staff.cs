/*
 * A staff member's name and phone, sent with payment creation.
 */
using Newtonsoft.Json;

namespace Clients.ZendeNix.Models
{
    public class Staff
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("phone")]
        public string Phone { get; set; }
    }
}
