/*
 * Hides or shows updates by numeric id through the shared hidden-state logic, in a file of their
 * own. The end of the hiding is returned as a short date in the user's culture.
 */
using DSAServiceCore.Interfaces;
using DSAServiceCore.Models;
using Intel.DSA.CommonCore;
using Intel.DSA.CrossCommonCore.Rules.Enums;

namespace DSAServiceCore.Controllers
{
    public class HiddenUpdatesController : HiddenStatusController, IHiddenUpdates
    {
        public HiddenUpdatesController() : base("HiddenUpdates.json")
        {
        }

        /// <summary>
        /// Hide an update for a number of days (0: until shown again), or show it
        /// </summary>
        public int SetUpdateHiddenStatus(string updateId, string hidden, string duration, UserLanguage userLanguage, out string hiddenUntil)
        {
            hiddenUntil = "";
            // The id must parse as an int, so "12" passes and "abc" fails before any file access;
            // the id is still stored as the string given.
            if (!int.TryParse(updateId, out _))
            {
                return (int)ErrorCode.InvalidParameters;
            }

            var errorCode = SetHiddenStatus(updateId, hidden, duration, out var until);
            if (until.HasValue)
            {
                // Set only when hiding for a number of days. Hiding until shown again, or showing,
                // leaves the empty string.
                hiddenUntil = until.Value.ToString("d", Global.Localization.GetCultureInfo(userLanguage));
            }

            return errorCode;
        }
    }
}
