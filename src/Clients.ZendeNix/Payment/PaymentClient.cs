/*
 * Sends payment requests through one RestSharp client, built in the constructor from the shared
 * config. That client adds the auth headers to each request and uses Newtonsoft serialization, so
 * the models' JSON names apply. Create, Cancel, Return and CheckPayment each build a request with
 * its own path, verb and timeout, then run it through the Execute or SafeExecute extension
 * together with the logger. If any of them throws, it logs the exception and returns a synthetic
 * response whose Data has Code Error and the exception message. Callers therefore get a response
 * object in every case and can test Data.Code the same way each time.
 */
using Clients.General;
using Clients.General.Extensions;
using Clients.ZendeNix.Base;
using Clients.ZendeNix.Models;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace Clients.ZendeNix.Payment
{
    public class PaymentClient : IPaymentClient
    {
        private const string PaymentCreatePath = "api/s1/operation/create";
        private const string PaymentCancelPath = "api/s1/operation/cancel";
        private const string PaymentReturnPath = "api/s1/operation/return";
        private const string PaymentCheckStatusPath = "/operation/result";

        public ILogger Logger { get; set; }
        public RestClient RestClient { get; set; }
        public ZendeNixConfig Settings { get; }


        public PaymentClient(ILogger logger, ZendeNixConfig settings, Func<HttpMessageHandler, HttpMessageHandler> configureMessageHandler = null)
        {
            Logger = logger;
            Settings = settings;

            // ServicePointManager is static, so this changes the process-wide default, not just
            // this client.
            ServicePointManager.UseNagleAlgorithm = false;

            // Client-wide limit of 10 s, which is 10000 ms. Redirects are followed for at most two
            // hops, and a body that does not parse leaves Data null instead of throwing.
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
            // Needed so that request bodies and replies use the JsonProperty names declared on the
            // models.
            RestClient.UseNewtonsoftJson();
        }

        public RestResponse<CreateResponse> Create(decimal cost, List<OrderItem> items, List<Staff> staff = null)
        {
            try
            {
                // Creation uses a short 5 s timeout. A null items list becomes a JSON null, while
                // Key and Staff are dropped from the body when null. Duration is the configured
                // payment lifetime in seconds.
                var request = new RestRequest
                {
                    Resource = PaymentCreatePath,
                    Method = Method.Post,
                    Timeout = (int)TimeSpan.FromSeconds(5).TotalMilliseconds
                }.AddJsonBody(
                    new CreateBody
                    {
                        Cost = cost,
                        Duration = Settings.PayLifetimeInSecond,
                        Items = items?.ToArray(),
                        Key = Settings.PosKey,
                        Staff = staff
                    }
                );

                return RestClient.Execute<CreateResponse>(request, Logger);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "При создании оерации оплаты произошел сбой: {ExMessage}", ex.Message);

                // Fallback that still gives callers Data: Code is Error with the exception text,
                // and CodeError stays None because no service error code is known. ErrorException
                // keeps the original exception.
                return new RestResponse<CreateResponse>
                {
                    Data = new CreateResponse
                    {
                        Code = Enums.ResponseCode.Error,
                        CodeError = Enums.ResponseCodeError.None,
                        Error = ex.Message
                    },
                    ErrorException = ex,
                    ErrorMessage = ex.Message
                };
            }
        }
        public RestResponse<CreateResponse> Create(decimal cost)
        {
            // Passes an empty list, so the body carries an empty items array rather than null.
            return Create(cost, new List<OrderItem>());
        }

        public RestResponse<CancelResponse> Cancel()
        {
            try
            {
                // The body holds only the configured POS key and no sale token. Timeout is 30 s.
                var request = new RestRequest
                {
                    Resource = PaymentCancelPath,
                    Method = Method.Post,
                    Timeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds,
                }.AddJsonBody(new { key = Settings.PosKey });

                return RestClient.Execute<CancelResponse>(request, Logger);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "при отмене последней операции произошел сбой: {ExMessage}", ex.Message);

                return new RestResponse<CancelResponse>
                {
                    Data = new CancelResponse
                    {
                        Code = Enums.ResponseCode.Error,
                        CodeError = Enums.ResponseCodeError.None,
                        Error = ex.Message
                    },
                    ErrorException = ex,
                    ErrorMessage = ex.Message
                };
            }
        }
        public RestResponse<ReturnResponse> Return(string saleToken)
        {
            try
            {
                // The sale token from creation goes in the JSON body as sale_token. Timeout is 30
                // s.
                var request = new RestRequest
                {
                    Resource = PaymentReturnPath,
                    Method = Method.Post,
                    Timeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds,
                }.AddJsonBody(new { sale_token = saleToken });

                return RestClient.SafeExecute<ReturnResponse>(request, Logger, 25, 25);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "При возврате средств за оплаченную операцию произошел сбой: {ExMessage}", ex.Message);

                return new RestResponse<ReturnResponse>
                {
                    Data = new ReturnResponse
                    {
                        Code = Enums.ResponseCode.Error,
                        CodeError = Enums.ResponseCodeError.None,
                        Error = ex.Message
                    },
                    ErrorException = ex,
                    ErrorMessage = ex.Message
                };
            }
        }
        public RestResponse<CheckPaymentResponse> CheckPayment(string saleToken)
        {
            try
            {
                // The status query is a GET with the sale token in the query string and no body,
                // with a 10 s timeout. Unlike the other paths, this one begins with a slash and
                // has no api/s1 segment.
                var request = new RestRequest
                {
                    Resource = PaymentCheckStatusPath,
                    Method = Method.Get,
                    Timeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds
                }.AddQueryParameter("sale_token", saleToken);

                return RestClient.Execute<CheckPaymentResponse>(request, Logger);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "При проверки статуса платежа произошел сбой: {ExMessage}", ex.Message);

                // Result is set to null so that a failed check reads as no known outcome rather
                // than as false.
                return new RestResponse<CheckPaymentResponse>
                {
                    Data = new CheckPaymentResponse
                    {
                        Code = Enums.ResponseCode.Error,
                        CodeError = Enums.ResponseCodeError.None,
                        Error = ex.Message,
                        Result = null
                    },
                    ErrorException = ex,
                    ErrorMessage = ex.Message
                };
            }
        }
    }
}
