/*
 * JSON body sent to create a payment operation. Key and staff are left out of the JSON when null,
 * but a null items array is still written as null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Clients.ZendeNix.Models
{
    public class CreateBody
    {
        [JsonProperty("cost")]
        public decimal Cost { get; set; }

        [JsonProperty("duration")]
        public int Duration { get; set; }

        [JsonProperty("items")]
        public OrderItem[] Items { get; set; }

        [JsonProperty("key", NullValueHandling = NullValueHandling.Ignore)]
        public string Key { get; set; }

        [JsonProperty("staff", NullValueHandling = NullValueHandling.Ignore)]
        public List<Staff> Staff { get; set; }
    }
}
