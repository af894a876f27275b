/*
 * Contract for waiting on a sale's payment result over a websocket, and for ending that wait.
 */
using Clients.ZendeNix.Models;
using System;

namespace Clients.ZendeNix.WebSocket
{
    public interface IZendeNixWebSocketClient
    {
        void PaymentWaiting(string socketServer, string saleToken, Action<OnPayCallbackResponce> callback);
        void CloseConnection();
    }
}
