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
        All,
        // Named by the desktop client (038): single bits above All, so Search | VFS and Search | Persistent stay distinct.
        Default = 1 << 3,
        Search = 1 << 4,
        VFS = 1 << 5,
        Persistent = 1 << 6,
        ECM = 1 << 7,
        Overlay = 1 << 8,
        Export = 1 << 9,
        DocumentMerger = 1 << 10,
        Advanced = 1 << 11,
        Paid = 1 << 12,
        Complete = 1 << 13,
        NoDraftsAbility = 1 << 14,
        A = 1 << 15,
        AB = 1 << 16,
        Mobile = 1 << 17,
        // Named by 038's attachments menu (batch printing).
        SimpleMerge = 1 << 18,
        AdvancedMerge = 1 << 19
    }
}
