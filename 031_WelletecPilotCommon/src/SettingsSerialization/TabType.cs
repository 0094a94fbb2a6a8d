namespace Welletec.Pilot.Common
{
    /// <summary>
    /// What kind of content a client tab shows, kept with its state to open it again.
    /// </summary>
    public enum TabType
    {
        Document,
        Reports,
        Chats,
        Search,
        XpsMerger,
        Calendar,
        NextTask,
        Extension,
        DraftSearch,
        ReportExplorer,
        FeatureSpace
    }
}
