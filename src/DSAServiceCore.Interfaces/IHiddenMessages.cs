/*
 * Hides or shows one message by id; the flag and day count are strings, and the result is an int
 * code.
 */
namespace DSAServiceCore.Interfaces
{
    public interface IHiddenMessages
    {
        int SetMessageHiddenStatus(string messageId, string hidden, string duration);
    }
}
