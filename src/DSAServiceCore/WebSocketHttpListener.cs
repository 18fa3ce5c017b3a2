/*
 * Runs a WebSocket server on the loopback address with one service at the root path, used to
 * broadcast text to connected clients. HttpPort holds the port after Start and 0 after Stop.
 */
using System.Net;
using DSAServiceCore.Interfaces;
using WebSocketSharp.Server;

namespace DSAServiceCore
{
    /// <summary>
    /// The WebSocket listener through which the service pushes messages to the UI
    /// </summary>
    public class WebSocketHttpListener : IWebSocketListener
    {
        private const string SERVICE_PATH = "/";
        private WebSocketServer _server;

        public int HttpPort { get; private set; }

        public void Start(int port)
        {
            _server = new WebSocketServer(IPAddress.Loopback, port);
            // UiClient overrides no handlers, so messages sent by clients are not acted on.
            _server.AddWebSocketService<UiClient>(SERVICE_PATH);
            _server.Start();
            HttpPort = port;
        }

        public void Stop()
        {
            _server?.Stop();
            HttpPort = 0;
        }

        public void SendToAll(string message)
        {
            // Before Start, _server is null and the message is silently dropped.
            _server?.WebSocketServices[SERVICE_PATH].Sessions.Broadcast(message);
        }

        private class UiClient : WebSocketBehavior
        {
        }
    }
}
