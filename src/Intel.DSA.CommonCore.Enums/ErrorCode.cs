/*
 * A separate error enum whose only member has the value -1.
 */
namespace Intel.DSA.CommonCore.Enums
{
    public enum ErrorCode
    {
        ErrorCreatingTemporaryProcess = -1
    }
}
