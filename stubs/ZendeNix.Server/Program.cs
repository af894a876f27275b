// Stand-in of the ZendeNix payment server, for trying and testing the Clients.ZendeNix clients.
// It is not the real service: it keeps its state in memory, serves only what the clients call,
// and never pays by itself: only a call of POST stub/pay marks a waiting operation paid.
using Clients.ZendeNix.Enums;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text.Json;
using System.Threading.Tasks;

namespace ZendeNix.Server
{
    public record StaffMember(string name, string phone);
    public record PosAccount(string name, string key, bool active);
    public record CreateRequest(decimal cost, string key);
    public record PosRequest(string key);
    public record SaleRequest(string sale_token, decimal tips);
    public record AccountRequest(string name);

    public class StubSettings
    {
        public string ApiKey { get; set; }
        public string UserToken { get; set; }
        public int PosLimit { get; set; }
        public List<StaffMember> Staff { get; set; } = new();
        public List<PosAccount> Pos { get; set; } = new();
    }

    public class Operation
    {
        public const short Waiting = 0, Paid = 1, Cancelled = 2, Returned = 3;
        public string SaleToken { get; init; }
        public string PosKey { get; init; }
        public decimal Cost { get; init; }
        public short Status { get; set; }
        public object DataPay { get; set; }
        public TaskCompletionSource Done { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public object View() => new { code = 1, sale_token = SaleToken, status = Status, result = Status == Waiting ? (bool?)null : Status != Cancelled, data_pay = DataPay };
    }

    public static class StubServer
    {
        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            var settings = app.Configuration.Get<StubSettings>();
            var operations = new List<Operation>();
            var sync = new object();
            Operation Find(string saleToken) => operations.Find(o => o.SaleToken == saleToken);
            bool IsUnknownPos(string key) => key != null && settings.Pos.All(pos => pos.key != key);

            app.UseWebSockets();
            app.Use(async (context, next) =>
            {
                if (!context.WebSockets.IsWebSocketRequest
                    && (context.Request.Headers["api-key"] != settings.ApiKey || context.Request.Headers["user-token"] != settings.UserToken))
                {
                    await Error(ResponseCodeError.InvalidKey, "Неверный api-key или user-token", StatusCodes.Status401Unauthorized).ExecuteAsync(context);
                    return;
                }
                await next();
            });

            app.MapPost("api/s1/operation/create", (CreateRequest body, HttpRequest request) =>
            {
                if (body.cost <= 0)
                {
                    return Error(ResponseCodeError.InvalidRequestParameters, "Сумма должна быть больше нуля");
                }
                lock (sync)
                {
                    if (IsUnknownPos(body.key))
                    {
                        return Error(ResponseCodeError.NotFoundPos, "Касса не найдена");
                    }
                    var operation = new Operation { SaleToken = Guid.NewGuid().ToString("N"), PosKey = body.key, Cost = body.cost };
                    operations.Add(operation);
                    var socket = $"ws://{request.Host}/ws";
                    return Results.Json(new
                    {
                        code = 1,
                        qrKey = $"zendenix:{operation.SaleToken}",
                        sale_token = operation.SaleToken,
                        data_socket = new { socket_server = socket, web_socket_server = socket }
                    });
                }
            });

            app.MapGet("operation/result", (string sale_token) =>
            {
                lock (sync)
                {
                    var operation = Find(sale_token);
                    return operation == null ? Error(ResponseCodeError.OperationNotFound, "Операция не найдена") : Results.Json(operation.View());
                }
            });

            app.MapPost("api/s1/operation/cancel", (PosRequest body) =>
            {
                lock (sync)
                {
                    if (IsUnknownPos(body.key))
                    {
                        return Error(ResponseCodeError.NotFoundPos, "Касса не найдена");
                    }
                    var operation = operations.LastOrDefault(o => o.PosKey == body.key && o.Status == Operation.Waiting);
                    if (operation == null)
                    {
                        return Error(ResponseCodeError.OperationNotFound, "Нет ожидающей операции");
                    }
                    operation.Status = Operation.Cancelled;
                    operation.Done.TrySetResult();
                    return Results.Json(new { code = 1 });
                }
            });

            app.MapPost("api/s1/operation/return", (SaleRequest body) =>
            {
                lock (sync)
                {
                    var operation = Find(body.sale_token);
                    if (operation?.Status == Operation.Returned)
                    {
                        return Error(ResponseCodeError.OperationInReturnStatus, "Операция уже возвращена");
                    }
                    if (operation?.Status != Operation.Paid)
                    {
                        return Error(ResponseCodeError.OperationNotFound, "Оплаченная операция не найдена");
                    }
                    operation.Status = Operation.Returned;
                    return Results.Json(new { code = 1 });
                }
            });

            app.MapPost("stub/pay", (SaleRequest body) =>
            {
                lock (sync)
                {
                    var operation = Find(body.sale_token);
                    if (operation?.Status != Operation.Waiting)
                    {
                        return Error(ResponseCodeError.OperationNotFound, "Ожидающая операция не найдена");
                    }
                    operation.Status = Operation.Paid;
                    operation.DataPay = new { start_cost = operation.Cost, cost = operation.Cost, tips = body.tips, cashback_spend = 0m, cashback_client = 0m, eqv = 0m, total_cost = operation.Cost + body.tips };
                    operation.Done.TrySetResult();
                    return Results.Json(operation.View());
                }
            });

            app.MapGet("api/s1/accounts", () =>
            {
                lock (sync)
                {
                    return Results.Json(settings.Pos.ToList());
                }
            });

            app.MapPost("api/s1/account/create", (AccountRequest body) =>
            {
                lock (sync)
                {
                    if (string.IsNullOrWhiteSpace(body.name))
                    {
                        return Error(ResponseCodeError.InvalidRequestParameters, "Пустое имя кассы", StatusCodes.Status400BadRequest);
                    }
                    if (settings.Pos.Count >= settings.PosLimit)
                    {
                        return Error(ResponseCodeError.PosCreationLimitExceeded, "Превышен лимит касс", StatusCodes.Status400BadRequest);
                    }
                    var pos = new PosAccount(body.name, Guid.NewGuid().ToString("N"), true);
                    settings.Pos.Add(pos);
                    return Results.Json(pos);
                }
            });

            app.MapGet("api/s1/staff", () => Results.Json(settings.Staff));

            app.Map("ws", async context =>
            {
                using var socket = await context.WebSockets.AcceptWebSocketAsync();
                var buffer = new byte[4096];
                var received = await socket.ReceiveAsync(buffer, context.RequestAborted);
                var saleToken = JsonDocument.Parse(buffer.AsMemory(0, received.Count)).RootElement.GetProperty("sale_token").GetString();
                Operation operation;
                lock (sync)
                {
                    operation = Find(saleToken);
                }
                if (operation == null)
                {
                    await socket.CloseAsync(WebSocketCloseStatus.InvalidPayloadData, "Операция не найдена", default);
                    return;
                }
                await operation.Done.Task.WaitAsync(context.RequestAborted);
                object view;
                lock (sync)
                {
                    view = operation.View();
                }
                await socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(view), WebSocketMessageType.Text, true, default);
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Операция завершена", default);
            });

            return app;
        }

        private static IResult Error(ResponseCodeError codeError, string error, int statusCode = StatusCodes.Status200OK)
            => Results.Json(new { code = 0, CodeError = (int)codeError, error }, statusCode: statusCode);
    }
}
