/*
 * Contract for reading the staff list, exposing the logger, the RestSharp client and the config
 * the implementation uses.
 */
using Clients.ZendeNix.Models;
using RestSharp;
using Serilog;

namespace Clients.ZendeNix.StaffClient
{
    public interface IStaffClient
    {

        ILogger Logger { get; set; }
        RestClient RestClient { get; set; }
        ZendeNixConfig Settings { get; }

        RestResponse GetStaff();
    }
}
