/*
 * Payment operations against the service: create with or without order lines and staff, cancel,
 * return by sale token, and status check. Each call hands back the RestSharp response, so callers
 * can read both the transport status and the parsed data.
 */
using Clients.ZendeNix.Models;
using RestSharp;
using Serilog;
using System.Collections.Generic;

namespace Clients.ZendeNix.Payment
{
    public interface IPaymentClient
    {
        ILogger Logger { get; set; }
        RestClient RestClient { get; set; }
        ZendeNixConfig Settings { get; }

        RestResponse<CancelResponse> Cancel();
        RestResponse<CreateResponse> Create(decimal cost, List<OrderItem> items, List<Staff> staff = null);
        RestResponse<CreateResponse> Create(decimal cost);
        RestResponse<ReturnResponse> Return(string saleToken);
        RestResponse<CheckPaymentResponse> CheckPayment(string saleToken);
    }
}
