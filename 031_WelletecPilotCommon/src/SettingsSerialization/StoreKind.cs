namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Where a setting is kept (see SettingsStoreFactory). No member is 0: the parameterless
    /// SerializableSetting leaves its Kind at default(StoreKind), which is kept in the roaming
    /// store, as Roaming and the user's kinds are. Local and LocalOnly stay on this computer, in the
    /// local cache folder; Global, Machine, System and All are shared by every user of the
    /// computer.
    /// </summary>
    public enum StoreKind
    {
        User = 1,
        Roaming = 2,
        Local = 3,
        Global = 4,
        UserSettings = 5,
        Machine = 6,
        LocalOnly = 7,
        All = 8,
        UserData = 9,
        System = 10
    }
}
