/*
 * Waits for one payment result over a websocket without blocking the caller. PaymentWaiting starts
 * a background task that connects, sends the sale token and then blocks on the event until a
 * message arrives, a disconnection occurs or CloseConnection is called; afterwards it stops and
 * disposes the socket. Received messages are deserialized and passed to the callback, and
 * connection state is published to RxWebSocketEvent. The socket field and the event are shared by
 * all calls on an instance.
 */
using Clients.ZendeNix.Models;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Net.WebSockets;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Websocket.Client;

namespace Clients.ZendeNix.WebSocket
{
    public class ZendeNixWebSocketClient : IZendeNixWebSocketClient, IDisposable
    {
        private WebsocketClient _webSocketClient;
        private readonly ILogger _logger;
        /// <summary>
        /// Set by a received message, by any disconnection or by CloseConnection. It is reset after
        /// each close so the next wait blocks again.
        /// </summary>
        private readonly ManualResetEvent _manualResetEvent;
        public ZendeNixWebSocketClient(ILogger logger)
        {
            _logger = logger;
            _manualResetEvent = new ManualResetEvent(false);
        }

        public void Dispose()
        {
            _webSocketClient?.Dispose();
            _manualResetEvent?.Dispose();
            _logger?.Information("[{0}] Disposing websocket client", nameof(ZendeNixWebSocketClient));
        }
        private void InitWebSocketClient(string url)
        {
            try
            {
                // Automatic reconnection is off, so a dropped connection releases the wait instead
                // of being re-opened.
                _webSocketClient = new WebsocketClient(new Uri(url))
                {
                    Name = nameof(ZendeNixWebSocketClient),
                    IsReconnectionEnabled = false,
                    ReconnectTimeout = TimeSpan.FromMinutes(10)
                };
                // Every disconnection is routed to Disconnect, which always sets the event.
                _webSocketClient.DisconnectionHappened.Subscribe(disconnectionInfo => Disconnect(disconnectionInfo));

                // Start runs on the thread pool and is waited on synchronously. A start failure is
                // only logged, so IsRunning must be checked afterwards.
                Task.Run(() =>
                {
                    try
                    {
                        _webSocketClient.StartOrFail().Wait();
                    }
                    catch (Exception ex)
                    {
                        _logger?.Information(ex, "[{0}] Failed to start websocket client: {1}", nameof(ZendeNixWebSocketClient), ex.Message);
                    }
                }).Wait();
            }
            catch (Exception ex)
            {
                _logger?.Information(ex, "[{0}] Failed to create websocket client: {1}", nameof(ZendeNixWebSocketClient), ex.Message);
                // Only creation failures reach this point, such as a malformed URL. They set the
                // flag to disconnected and rethrow into the background task.
                RxWebSocketEvent.IsDisconnected(true);
                throw;
            }
        }
        private void Disconnect(DisconnectionInfo disconnectionInfo)
        {
            // An error drop sets the flag to disconnected. A normal exit clears the flag only when
            // the close status is NormalClosure. Other disconnection types leave the flag
            // unchanged.
            if (disconnectionInfo.Type == DisconnectionType.Error)
            {
                _logger?.Information(disconnectionInfo.Exception, "[{0}] Failed to disconnect websocket client:\r\nType: {1}\r\nDescription: {2}\r\n{3}",
                    nameof(ZendeNixWebSocketClient), disconnectionInfo.Type, disconnectionInfo.Exception?.Message, disconnectionInfo.CloseStatus);
                RxWebSocketEvent.IsDisconnected(true);
            }

            else if (disconnectionInfo.Type == DisconnectionType.Exit)
            {
                _logger?.Information("[{0}] Websocket client disconnected:\r\nType: {1}\r\nDescription: {2}\r\n{3}",
                    nameof(ZendeNixWebSocketClient), disconnectionInfo.Type, disconnectionInfo.CloseStatusDescription, disconnectionInfo.CloseStatus);

                if (disconnectionInfo.CloseStatus != null && disconnectionInfo.CloseStatus == WebSocketCloseStatus.NormalClosure)
                {
                    RxWebSocketEvent.IsDisconnected(false);
                }
            }
            // Set for every disconnection type, so a waiting task moves on to closing.
            _manualResetEvent.Set();
        }

        public void PaymentWaiting(string socketServer, string saleToken, Action<OnPayCallbackResponce> callback)
        {
            try
            {
                // Fire-and-forget: the method returns at once. The catch below only sees failures
                // in starting the task, not exceptions raised inside it.
                Task.Run(() =>
                {
                    var onPayCallbackRequest = new OnPayCallbackRequest
                    {
                        SaleToken = saleToken,
                    };
                    // The flag is set to false at the start of each wait. InitWebSocketClient or
                    // Disconnect set it back to true on failure.
                    RxWebSocketEvent.IsDisconnected(false);
                    InitWebSocketClient(socketServer);
                    // If start failed, nothing is sent and no handler is attached, yet the task
                    // still waits below until a disconnection or CloseConnection.
                    if (_webSocketClient.IsRunning)
                    {
                        _webSocketClient.Send(JsonConvert.SerializeObject(onPayCallbackRequest));
                        _webSocketClient.MessageReceived.Subscribe(msg =>
                        {
                            try
                            {
                                _logger?.Information("[{0}] Received message: {@1}", nameof(ZendeNixWebSocketClient), msg);
                                // The event is set before the callback runs, so closing may start
                                // while the callback is still executing.
                                _manualResetEvent.Set();
                                callback.Invoke(JsonConvert.DeserializeObject<OnPayCallbackResponce>(msg.Text));
                            }
                            catch (Exception ex)
                            {
                                _logger?.Information(ex, "[{0}] Failed to received message: {1}", nameof(PaymentWaiting), ex.Message);
                                // A message that fails to parse, or a callback that throws, sets
                                // the flag to disconnected.
                                RxWebSocketEvent.IsDisconnectedEvent.OnNext(true);
                            }
                        });

                        _logger?.Information("[{0}] Sending request to socket server: {@CallbackRequest}.", nameof(ZendeNixWebSocketClient), onPayCallbackRequest);
                    }
                    // Blocks this background thread until the event is set.
                    _manualResetEvent.WaitOne();
                    CloseWebSocketConnection();
                });
            }
            catch (Exception ex)
            {
                _logger?.Information(ex, "[{0}] Failed to executing method {1}: {2}", nameof(PaymentWaiting), nameof(PaymentWaiting), ex.Message);
                // Clears the event so that a stale signal does not release a later wait.
                _manualResetEvent.Reset();
            }
        }
        private void CloseWebSocketConnection()
        {
            try
            {
                // Order is stop, then dispose, then reset. The reset comes last so that any signal
                // raised while stopping does not carry over to the next wait.
                _webSocketClient?.Stop(WebSocketCloseStatus.NormalClosure, "Closing websocket connection").Wait();
                _webSocketClient?.Dispose();
                _manualResetEvent.Reset();
                _logger?.Information("[{0}] Websocket connection closed.", nameof(ZendeNixWebSocketClient));
            }
            catch (AggregateException aggregateException)
            {
                _logger?.Information(aggregateException, "[{0}] Failed to close websocket connection: {1}", nameof(ZendeNixWebSocketClient), aggregateException.GetBaseException()?.Message);
            }
            catch (Exception ex)
            {
                _logger?.Information(ex, "[{0}] Failed to close websocket connection: {1}", nameof(ZendeNixWebSocketClient), ex.Message);
            }
        }

        public void CloseConnection()
        {
            // Only releases the waiting task. The background task itself does the stop and
            // dispose.
            _manualResetEvent.Set();
        }
    }
}
