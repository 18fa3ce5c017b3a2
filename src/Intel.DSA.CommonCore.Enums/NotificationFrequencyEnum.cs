/*
 * How often to notify: never, immediately, daily or weekly; Never is 0.
 */
namespace Intel.DSA.CommonCore.Enums
{
    public enum NotificationFrequencyEnum
    {
        Never,
        Immediate,
        Daily,
        Weekly
    }
}
