namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Deny = 0, so the default value denies.
    /// </summary>
    public enum MergeChangePolicy
    {
        Deny = 0,
        Allow = 1,
        /// <summary>
        /// The client repository adds these changes to its open parallel transaction.
        /// </summary>
        MergeParallel = 2,
        // Named by the desktop client (038).
        LoadToQueue = 3,
        Intersect = 4,
        // Named by the desktop client's publish to the drive (038's EcmStorageController).
        ServerPriority = 5,
        // Named by the drive's commit queue (038's, built as 079's) for the unlock after a commit.
        OriginFirst = 6
    }
}
