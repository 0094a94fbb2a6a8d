namespace Welletec.Pilot.Common
{
    /// <summary>
    /// What the client may do, from least to most; callers compare the values by order.
    /// </summary>
    public enum ClientFeatures
    {
        None,
        TaskManager,
        FreezeAndPublish,
        WebDrive,
        NoDraftsAbility,
        All,
        // Other names the desktop client (038) compares by, each standing for the level of the same role.
        PilotStorage = FreezeAndPublish,
        Export = FreezeAndPublish,
        DocumentMerger = FreezeAndPublish,
        ECM = WebDrive,
        Complete = All,
        Advanced = All,
        Paid = All,
        Search = All,
        VFS = All,
        Persistent = All,
        A = All,
        AB = NoDraftsAbility,
        // Single bits no licence gives.
        Default = 1 << 3,
        Overlay = 1 << 8,
        Mobile = 1 << 17,
        // Named by 038's attachments menu (batch printing).
        SimpleMerge = 1 << 18,
        AdvancedMerge = 1 << 19
    }
}
