/*
 * Exposes the listening port and a broadcast that sends one text message to every connected
 * client.
 */
namespace DSAServiceCore.Interfaces
{
    public interface IWebSocketListener
    {
        int HttpPort { get; }
        void SendToAll(string message);
    }
}
