/*
 * Fetches the staff list using a client configured like the payment and POS clients. GetStaff
 * returns an untyped response, so callers must parse Content themselves. If the call throws, it
 * logs the exception and returns a response carrying only that exception.
 */
using Clients.General;
using Clients.General.Extensions;
using Clients.ZendeNix.Base;
using Clients.ZendeNix.Models;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;
using System;
using System.Net;
using System.Net.Http;

namespace Clients.ZendeNix.StaffClient
{
    public class StaffClient : IStaffClient
    {
        private const string GetStaffPath = "api/s1/staff";


        public ILogger Logger { get; set; }
        public RestClient RestClient { get; set; }
        public ZendeNixConfig Settings { get; }


        public StaffClient(ILogger logger, ZendeNixConfig settings, Func<HttpMessageHandler, HttpMessageHandler> configureMessageHandler = null)
        {
            Logger = logger;
            Settings = settings;
            // Process-wide static setting, not scoped to this client.
            ServicePointManager.UseNagleAlgorithm = false;


            var restClientOptions = new RestClientOptions
            {
                BaseUrl = new Uri(Settings.Server),
                MaxTimeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds,
                FollowRedirects = true,
                MaxRedirects = 2,
                ThrowOnDeserializationError = false,
                Expect100Continue = true,
                ConfigureMessageHandler = configureMessageHandler
            };
            RestClient = new RestClient(restClientOptions)
            {
                Authenticator = new Authenticator(Settings.ApiKey, Settings.UserToken)
            };
            RestClient.UseNewtonsoftJson();
        }

        public RestResponse GetStaff()
        {
            try
            {
                // GET with no body or parameters. Its 10 s timeout equals the client-wide limit.
                var request = new RestRequest
                {
                    Resource = GetStaffPath,
                    Method = Method.Get,
                    Timeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds
                };

                // Untyped Execute, so nothing is bound to a model and the body stays in Content.
                return RestClient.Execute(request, Logger);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "При получении списка сотрудников приозошла ошибка: {ExMessage}", ex.Message);
                // No Content or status is set here, so Content is null. Callers should check
                // ErrorException before parsing.
                return new RestResponse
                {
                    ErrorException = ex,
                    ErrorMessage = ex.Message
                };
            }
        }
    }
}
