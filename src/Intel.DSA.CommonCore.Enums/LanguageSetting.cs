namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// The chosen language: SystemDefault, or a name that must match a UserLanguage member.
    /// </summary>
    public enum LanguageSetting
    {
        SystemDefault,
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
