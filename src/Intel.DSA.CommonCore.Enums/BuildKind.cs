/*
 * Build kinds; Prod, with value 0, is the fallback for a missing setting.
 */
namespace Intel.DSA.CommonCore.Enums
{
    public enum BuildKind
    {
        Prod,
        Beta,
        Dev
    }
}
