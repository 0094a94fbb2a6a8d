namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// The kind reported with each search update.
    /// </summary>
    public enum SearchResultKind
    {
        Local,
        Remote,
        Files
    }
}
