// Stand-in for the YLWebSocket library: only the members SocketClient names. Nothing in the
// project creates a WebSocket, so nothing here connects.
using System;

namespace YLWebSocket
{
    public class WebSocket
    {
        public enum State { Closed, Connecting, Connected, Closing }
        public State state { get; private set; }
        public event Action onConnected;
        public event Action onClosed;
        public event Action<byte[]> onReceived;
    }
}
