/*
 * Amounts breakdown of a payment as the service reports it: starting and final cost, tips,
 * cashback spent and credited, an eqv figure and the total, all as decimals.
 */
using Newtonsoft.Json;

namespace Clients.ZendeNix.Models
{
    public class DataPay
    {
        [JsonProperty("start_cost")]
        public decimal StartCost { get; set; }
        [JsonProperty("cost")]
        public decimal Cost { get; set; }

        [JsonProperty("tips")]
        public decimal Tips { get; set; }

        [JsonProperty("cashback_spend")]
        public decimal CashbackSpend { get; set; }

        [JsonProperty("cashback_client")]
        public decimal CashbackClient { get; set; }

        [JsonProperty("eqv")]
        public decimal Eqv { get; set; }

        [JsonProperty("total_cost")]
        public decimal TotalCost { get; set; }
    }
}
