namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// The kind reported with each search update.
    /// </summary>
    public enum SearchResultKind
    {
        Local,
        Remote,
        Files,
        // Named by the plug-in host (076).
        AllResult,
        IconsOnlyResult,
        IdsOnly
    }
}
