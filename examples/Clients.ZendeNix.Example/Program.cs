/*
 * Runs one payment from the command line, handing one ZendeNixConfig to PosClient and
 * PaymentClient and taking the socket address and sale token for the WebSocket wait from the
 * create response. PosKey is written into the config from the account list before PaymentClient
 * receives it. The WebSocket callback and the main thread meet only through a
 * ManualResetEventSlim, which the callback sets and the main thread waits on for
 * PayLifetimeInSecond seconds.
 */
using Clients.ZendeNix.Enums;
using Clients.ZendeNix.Models;
using Clients.ZendeNix.Payment;
using Clients.ZendeNix.Pos;
using Clients.ZendeNix.WebSocket;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Clients.ZendeNix.Example
{
    // Lists the POS accounts, creates a payment on the first one, waits for its result over the WebSocket
    // for the payment's lifetime and cancels it when nothing came.
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("Usage: <server> <api-key> <user-token> <cost>");
                return;
            }
            // Warning level hides the Information logs of each request and response, so only retry
            // warnings and failed responses are printed.
            var logger = new LoggerConfiguration().MinimumLevel.Warning().WriteTo.Console().CreateLogger();
            var config = new ZendeNixConfig { Server = args[0], ApiKey = args[1], UserToken = args[2], PayLifetimeInSecond = 60 };
            // Invariant culture makes "12.50" parse with a dot on any machine, and text that is no
            // number throws FormatException.
            var cost = decimal.Parse(args[3], CultureInfo.InvariantCulture);

            var posList = new PosClient(logger, config).GetPosList();
            if (posList.Count == 0)
            {
                Console.WriteLine("Нет ни одной кассы");
                return;
            }
            config.PosKey = posList[0].PosKey;

            var payment = new PaymentClient(logger, config);
            var created = payment.Create(cost, new List<OrderItem> { new OrderItem { Title = "Товар", Amount = 1, Price = cost } });
            // The null-conditional check also catches a response with no Data, and the message
            // then falls back to the response's ErrorMessage.
            if (created.Data?.Code != ResponseCode.Ok)
            {
                Console.WriteLine($"Ошибка создания оплаты: {created.Data?.CodeError} {created.Data?.Error ?? created.ErrorMessage}");
                return;
            }
            Console.WriteLine($"qrKey: {created.Data.QrKey}\nsale_token: {created.Data.SaleToken}");

            var done = new ManualResetEventSlim();
            var webSocket = new ZendeNixWebSocketClient(logger);
            webSocket.PaymentWaiting(created.Data.DataSocket.SocketServer, created.Data.SaleToken, callback =>
            {
                Console.WriteLine($"Результат: {callback.Result}, статус {callback.Status}, итого {callback.DataPay?.TotalCost}");
                done.Set();
            });
            if (!done.Wait(TimeSpan.FromSeconds(config.PayLifetimeInSecond)))
            {
                webSocket.CloseConnection();
                // Cancel gets no sale token, and the stub server cancels the latest waiting
                // operation of the POS key.
                var cancel = payment.Cancel();
                Console.WriteLine($"Оплаты нет, отмена: {cancel.Data?.Code} {cancel.Data?.CodeError} {cancel.Data?.Error ?? cancel.ErrorMessage}");
            }
        }
    }
}
