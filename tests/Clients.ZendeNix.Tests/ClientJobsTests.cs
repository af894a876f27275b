/*
 * Drives each Clients.ZendeNix client against the WebApplication from StubServer.Build, whose
 * in-memory operations and accounts therefore never carry over between tests. The config is read
 * back from the running stub, including its bound URL, keys and first POS key, so the tests follow
 * whatever settings the stub loads. Payments are completed through the stub/pay route by Pay, and
 * failures are staged with ClosedAddress and with FailingHandler, which answers 503 for a set
 * number of calls.
 */
using Clients.General.Extensions;
using Clients.ZendeNix.Base;
using Clients.ZendeNix.Enums;
using Clients.ZendeNix.Models;
using Clients.ZendeNix.Payment;
using Clients.ZendeNix.Pos;
using Clients.ZendeNix.WebSocket;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using ZendeNix.Server;

namespace Clients.ZendeNix.Tests
{
    // Every job against the stand-in ZendeNix server of stubs/, started afresh for each test.
    public class ClientJobsTests : IAsyncLifetime
    {
        private readonly ILogger _logger = new LoggerConfiguration().CreateLogger();
        private WebApplication _stub;
        private ZendeNixConfig _config;

        public async Task InitializeAsync()
        {
            // Port 0 lets the system pick a free port, and Urls is read after StartAsync, so it
            // carries the port actually bound.
            _stub = StubServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            await _stub.StartAsync();
            _config = new ZendeNixConfig
            {
                Server = _stub.Urls.First() + "/",
                ApiKey = _stub.Configuration["ApiKey"],
                UserToken = _stub.Configuration["UserToken"],
                PosKey = _stub.Configuration["Pos:0:key"],
                PayLifetimeInSecond = 60
            };
        }

        public Task DisposeAsync() => _stub.DisposeAsync().AsTask();

        [Fact]
        public void Create_AnswersSaleTokenQrKeyAndSocket()
        {
            var payment = new PaymentClient(_logger, _config);
            var items = new List<OrderItem> { new OrderItem { Title = "Кофе", Amount = 2, Price = 150 } };
            var staff = new List<Staff> { new Staff { Name = "Иван Петров", Phone = "+70000000001" } };
            foreach (var response in new[] { payment.Create(300, items, staff), payment.Create(300) })
            {
                Assert.Equal(ResponseCode.Ok, response.Data.Code);
                // The stub builds qrKey as a prefix plus the sale token, which is why Contains
                // holds.
                Assert.Contains(response.Data.SaleToken, response.Data.QrKey);
                Assert.StartsWith("ws://", response.Data.DataSocket.SocketServer);
            }
        }

        [Fact]
        public void CheckPayment_IsWaitingThenPaid()
        {
            var payment = new PaymentClient(_logger, _config);
            var saleToken = payment.Create(100).Data.SaleToken;
            var waiting = payment.CheckPayment(saleToken).Data;
            Assert.Equal(ResponseCode.Ok, waiting.Code);
            // The stub reports result null while waiting, true once paid or returned, and false
            // once cancelled.
            Assert.Null(waiting.Result);
            Pay(saleToken, 10);
            var paid = payment.CheckPayment(saleToken).Data;
            Assert.True(paid.Result);
            // Cost 100 plus 10 tips gives the stub's total_cost of 110.
            Assert.Equal(110, paid.DataPay.TotalCost);
        }

        [Fact]
        public void Cancel_CancelsLastWaitingOperation_ThenFindsNone()
        {
            var payment = new PaymentClient(_logger, _config);
            var saleToken = payment.Create(100).Data.SaleToken;
            // The stub cancels the latest waiting operation of the POS key, which is this one, so
            // a second Cancel finds no waiting operation.
            Assert.Equal(ResponseCode.Ok, payment.Cancel().Data.Code);
            Assert.False(payment.CheckPayment(saleToken).Data.Result);
            var none = payment.Cancel().Data;
            Assert.Equal(ResponseCode.Error, none.Code);
            Assert.Equal(ResponseCodeError.OperationNotFound, none.CodeError);
        }

        [Fact]
        public void Return_RefundsPaidOperation_Once()
        {
            var payment = new PaymentClient(_logger, _config);
            var saleToken = payment.Create(100).Data.SaleToken;
            Pay(saleToken, 0);
            Assert.Equal(ResponseCode.Ok, payment.Return(saleToken).Data.Code);
            // The first return moves the operation to Returned, so the second is refused with
            // OperationInReturnStatus.
            Assert.Equal(ResponseCodeError.OperationInReturnStatus, payment.Return(saleToken).Data.CodeError);
        }

        [Fact]
        public async Task PaymentWaiting_CallsBackWithPaidResult_OrReportsDisconnection()
        {
            // The null pass checks that the WebSocket client works with no logger.
            foreach (var logger in new[] { _logger, null })
            {
                var created = new PaymentClient(_logger, _config).Create(100).Data;
                var callback = new TaskCompletionSource<OnPayCallbackResponce>();
                new ZendeNixWebSocketClient(logger).PaymentWaiting(created.DataSocket.SocketServer, created.SaleToken, result => callback.TrySetResult(result));
                // Paying right after PaymentWaiting cannot outrun the socket: the stub awaits the
                // operation's Done task, which stays completed, so a socket that connects late
                // still gets the paid view.
                Pay(created.SaleToken, 5);
                var paid = await callback.Task.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.True(paid.Result);
                Assert.Equal(105, paid.DataPay.TotalCost);
                Assert.False(RxWebSocketEvent.IsDisconnectedEvent.Value);
            }

            // A port with no listener and an address that is no URI must both end in a
            // disconnection report rather than an exception.
            foreach (var socketServer in new[] { ClosedAddress("ws"), "not a socket address" })
            {
                // Skip(1) drops the first value this subscription gets, and subscribing before
                // PaymentWaiting keeps the disconnection it causes from being missed.
                var disconnected = RxWebSocketEvent.IsDisconnectedEvent.Skip(1).Where(isDisconnected => isDisconnected).FirstAsync().ToTask();
                new ZendeNixWebSocketClient(_logger).PaymentWaiting(socketServer, "sale-token", result => { });
                Assert.True(await disconnected.WaitAsync(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void Pos_ListsAccounts_CreatesOne_RefusesEmptyName()
        {
            var pos = new PosClient(_logger, _config);
            Assert.Equal(_config.PosKey, Assert.Single(pos.GetPos().Data).PosKey);
            var created = pos.CreatePost("Касса 2");
            Assert.Contains(pos.GetPosList(), account => account.PosKey == created.PosKey && account.IsEnabled);
            // The stub refuses an empty name with 400, and the test expects CreatePost to give
            // null then.
            Assert.Null(pos.CreatePost(""));
        }

        [Fact]
        public void GetStaff_AnswersBranchStaff()
        {
            var response = new StaffClient.StaffClient(_logger, _config).GetStaff();
            var staff = JsonConvert.DeserializeObject<List<Staff>>(response.Content);
            Assert.Equal(_stub.Configuration["Staff:0:name"], staff[0].Name);
        }

        [Fact]
        public void Errors_WrongKeyAndServerDown_AreAnsweredNotThrown()
        {
            _config.ApiKey = "wrong-api-key";
            // The stub answers a wrong key with HTTP 401 and a JSON body, which the client still
            // exposes as Data carrying InvalidKey.
            Assert.Equal(ResponseCodeError.InvalidKey, new PaymentClient(_logger, _config).Create(100).Data.CodeError);

            // Nothing listens on this port, so the call fails at connection and comes back as an
            // unsuccessful response with ErrorMessage set.
            _config.Server = ClosedAddress("http");
            var response = new PaymentClient(_logger, _config).Create(100);
            Assert.False(response.IsSuccessful);
            Assert.NotNull(response.ErrorMessage);
        }

        [Fact]
        public void Return_RetriesUnsuccessfulCall_UpToItsAttempts()
        {
            // Thirty 503 answers outlast the attempts, and the test expects Return to stop after
            // 25 calls, while with one failure the second call succeeds.
            foreach (var (failures, calls, successful) in new[] { (30, 25, false), (1, 2, true) })
            {
                var handler = new FailingHandler(failures);
                Assert.Equal(successful, new PaymentClient(_logger, _config, _ => handler).Return("sale-token").IsSuccessful);
                Assert.Equal(calls, handler.Calls);
            }
        }

        private void Pay(string saleToken, decimal tips)
        {
            // The stub rejects any non-WebSocket request whose api-key and user-token headers
            // differ from its settings, so Pay authenticates with the same keys as the clients.
            var client = new RestClient(_config.Server) { Authenticator = new Authenticator(_config.ApiKey, _config.UserToken) };
            Assert.True(client.Execute(new RestRequest("stub/pay", Method.Post).AddJsonBody(new { sale_token = saleToken, tips }), _logger).IsSuccessful);
        }

        private static string ClosedAddress(string scheme)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The port is read while bound and then released by Stop, leaving an address where
            // connections are refused.
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"{scheme}://127.0.0.1:{port}/";
        }

        private class FailingHandler : HttpMessageHandler
        {
            private readonly int _failures;
            public int Calls { get; private set; }

            public FailingHandler(int failures)
            {
                _failures = failures;
            }

            /// <summary>
            /// Calls is counted before the comparison: with failures 1, call one gets 503 and call
            /// two gets 200.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
                => Task.FromResult(new HttpResponseMessage(++Calls > _failures ? HttpStatusCode.OK : HttpStatusCode.ServiceUnavailable) { RequestMessage = request });
        }
    }
}
