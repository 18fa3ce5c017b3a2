/*
 * Supported UI languages; each value indexes the culture-name table, so their order must match it.
 */
namespace Intel.DSA.CrossCommonCore.Rules.Enums
{
    public enum UserLanguage
    {
        En,
        Fr,
        De,
        Es,
        Id,
        PtBr,
        Ja,
        Th,
        Vi,
        Ko,
        ZhCn,
        ZhTw
    }
}
