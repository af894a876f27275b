/*
 * One line of an order sent with payment creation, holding its title, amount and price.
 */
using Newtonsoft.Json;

namespace Clients.ZendeNix.Models
{
    public class OrderItem
    {
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        [JsonProperty("price")]
        public decimal Price { get; set; }
    }
}
