/*
 * Names the standard tabs, from Documents and Chats to Reports and XPS merging.
 */
namespace Welletec.Pilot.SDK
{
    public enum StandardTabType
    {
        Documents,
        Chats,
        NextTask,
        Calendar,
        Reports,
        XpsMerger
    }
}
