using DSAServiceCore.Interfaces;

namespace DSAServiceCore.Controllers
{
    public class HiddenMessagesController : HiddenStatusController, IHiddenMessages
    {
        public HiddenMessagesController() : base("HiddenMessages.json")
        {
        }

        /// <summary>
        /// Hide a message for a number of days (0: until shown again), or show it
        /// </summary>
        public int SetMessageHiddenStatus(string messageId, string hidden, string duration)
        {
            return SetHiddenStatus(messageId, hidden, duration, out _);
        }
    }
}
