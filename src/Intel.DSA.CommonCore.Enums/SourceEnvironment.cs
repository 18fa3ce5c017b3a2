/*
 * Lists the two environments that the SourceEnvironment setting can hold.
 */
namespace Intel.DSA.CommonCore.Enums
{
    public enum SourceEnvironment
    {
        Production,
        Staging
    }
}
