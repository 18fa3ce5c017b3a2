/*
 * Error codes sent to WebSocket clients; IcipDialogOpenFailed is the only one.
 */
namespace DSAServiceCore.Controllers.DsaWebClient
{
    public enum WebSocketErrorCode
    {
        IcipDialogOpenFailed
    }
}
