namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Where a setting is kept (see SettingsStoreFactory). No member is 0: the parameterless
    /// SerializableSetting leaves its Kind at default(StoreKind), which is kept in the roaming
    /// store, as Roaming and the user's kinds are. Local and LocalOnly stay on this computer, in the
    /// local cache folder; Global, Machine, System and All are shared by every user of the
    /// computer. Application and Settings are the user's, kept in the roaming store; Server and
    /// Database belong to the server's database the client is connected to, kept in its local cache
    /// folder; None and Session are kept in no store (the serializer passes them over).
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
        System = 10,
        None = 11,
        Application = 12,
        Server = 13,
        Settings = 14,
        Database = 15,
        Session = 16
    }
}
