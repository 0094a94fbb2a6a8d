namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// Unknown is the first member and therefore the default value of an uninitialised DataState
    /// field.
    /// </summary>
    public enum DataState
    {
        /// <summary>
        /// NoData and NonExistent are distinct states, so do not merge them when adding checks.
        /// </summary>
        Unknown, NoData, Loaded, NonExistent,
        // Named by the desktop client (038).
        Editing,
        ParentIsOtherWorkspace,
        // Named by the plug-in host (076).
        Draft,
        JustDeleted,
        JustCreated
    }
}
