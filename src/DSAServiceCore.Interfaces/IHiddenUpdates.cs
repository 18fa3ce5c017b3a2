/*
 * Like the message form but for updates; it also takes the user's language and outputs the end of
 * the hiding as text.
 */
using Intel.DSA.CrossCommonCore.Rules.Enums;

namespace DSAServiceCore.Interfaces
{
    public interface IHiddenUpdates
    {
        int SetUpdateHiddenStatus(string updateId, string hidden, string duration, UserLanguage userLanguage, out string hiddenUntil);
    }
}
