/*
 * Process-wide disconnection flag held in a BehaviorSubject. It starts false, and each new
 * subscriber first receives the latest value.
 */
using System.Reactive.Subjects;

namespace Clients.ZendeNix.WebSocket
{
    public static class RxWebSocketEvent
    {
        public static readonly BehaviorSubject<bool> IsDisconnectedEvent = new BehaviorSubject<bool>(false);
        public static void IsDisconnected(bool isDisconnected) => IsDisconnectedEvent.OnNext(isDisconnected);
    }
}
