/*
 * Lists and creates points of sale through its own RestSharp client, configured like the payment
 * client with auth headers and Newtonsoft JSON. GetPos returns the typed response, or, if the call
 * throws, a response holding an empty list. GetPosList builds on GetPos and turns an unsuccessful
 * or thrown call into a logged empty list. CreatePost returns null on failure, so callers cannot
 * tell an error from an empty result.
 */
using Clients.General;
using Clients.General.Extensions;
using Clients.ZendeNix.Base;
using Clients.ZendeNix.Models;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace Clients.ZendeNix.Pos
{
    public class PosClient : IPosClient
    {
        private readonly RestClient _restClient;
        private readonly ILogger _logger;
        private const string PosListPath = "api/s1/accounts";
        private const string PosCreatePath = "api/s1/account/create";


        /// <summary>
        /// Settings are read only here. Unlike the payment client, no config is kept on the
        /// instance.
        /// </summary>
        public PosClient(ILogger logger, ZendeNixConfig settings, Func<HttpMessageHandler, HttpMessageHandler> configureMessageHandler = null)
        {
            _logger = logger;

            // Process-wide static setting, shared with the other clients that also set it.
            ServicePointManager.UseNagleAlgorithm = false;
            var restClientOptions = new RestClientOptions
            {
                BaseUrl = new Uri(settings.Server),
                MaxTimeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds,
                FollowRedirects = true,
                MaxRedirects = 2,
                ThrowOnDeserializationError = false,
                Expect100Continue = true,
                ConfigureMessageHandler = configureMessageHandler
            };

            _restClient = new RestClient(restClientOptions)
            {
                Authenticator = new Authenticator(settings.ApiKey, settings.UserToken)
            };
            _restClient.UseNewtonsoftJson();
        }

        public RestResponse<List<PosData>> GetPos()
        {
            try
            {
                var request = new RestRequest
                {
                    Resource = PosListPath,
                    Method = Method.Get,
                    Timeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds
                };

                return _restClient.Execute<List<PosData>>(request, _logger);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "{ExMessage}", ex.Message);

                // Data is an empty list rather than null, so callers can enumerate it even after a
                // failure.
                return new RestResponse<List<PosData>>
                {
                    Data = Enumerable.Empty<PosData>().ToList(),
                    ErrorException = ex,
                    ErrorMessage = ex.Message
                };
            }
        }
        public List<PosData> GetPosList()
        {
            try
            {
                var restResponse = GetPos();
                // A failed call is turned into an exception whose message is the raw body, then
                // caught just below and logged. A successful call whose body did not parse still
                // returns null Data here.
                if (!restResponse.IsSuccessful)
                {
                    throw new Exception(restResponse.Content);
                }
                return restResponse.Data;
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "При запросе списка касс произошел сбой: {ExMessage}", ex.Message);
            }
            // Reached only after a failure. The empty list looks the same as a service that has no
            // points of sale.
            return new List<PosData>();
        }
        public PosData CreatePost(string posName)
        {
            try
            {
                // The POS name goes in the JSON body as name, and the reply is parsed as a single
                // PosData.
                var request = new RestRequest
                {
                    Resource = PosCreatePath,
                    Method = Method.Post,
                    Timeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds
                }.AddJsonBody(new { name = posName });

                var restResponse = _restClient.Execute<PosData>(request, _logger);
                if (!restResponse.IsSuccessful)
                {
                    throw new Exception(restResponse.Content);
                }
                return restResponse.Data;
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "При запросе создания кассы произошел сбой: {ExMessage}", ex.Message);
            }
            // Null signals that creation failed. The details are only in the log.
            return null;
        }

    }
}
