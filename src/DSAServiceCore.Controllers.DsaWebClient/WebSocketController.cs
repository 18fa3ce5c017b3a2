/*
 * Builds ICIP dialog result messages as flat JSON objects of string fields and hands them to the
 * app's WebSocket listener through SendToAll. Both overloads use the same Type value, and the
 * error form carries a code name and a message instead of OptIn.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DSAServiceCore.Controllers.DsaWebClient
{
    /// <summary>
    /// Sends messages to every UI client connected to the WebSocket listener
    /// </summary>
    public class WebSocketController
    {
        private const string ICIP_DIALOG_RESULT = "IcipDialogResult";

        public Task SendIcipDialogResult(string optIn)
        {
            return Send(new Dictionary<string, string>
            {
                { "Type", ICIP_DIALOG_RESULT },
                { "OptIn", optIn }
            });
        }

        public Task SendIcipDialogResult(WebSocketErrorCode errorCode, string message)
        {
            return Send(new Dictionary<string, string>
            {
                { "Type", ICIP_DIALOG_RESULT },
                { "ErrorCode", errorCode.ToString() },
                { "Message", message }
            });
        }

        private static Task Send(Dictionary<string, string> message)
        {
            // Serialized and sent on the thread pool; when no listener exists the conditional call
            // does nothing and the task still completes.
            return Task.Run(() => DsaApp.DsaApp.WebSocketHttpListener?.SendToAll(JsonConvert.SerializeObject(message)));
        }
    }
}
