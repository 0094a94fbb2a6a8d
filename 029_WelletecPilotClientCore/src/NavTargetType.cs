/*
 * Kinds of navigation target. None is first, so it is 0, the default of an unset field; the rest
 * cover objects, tasks, files, reports, chats and tabs.
 */
namespace Welletec.Pilot.ClientCore
{
    public enum NavTargetType
    {
        None,
        Object,
        Task,
        ProjectFile,
        Report,
        Chat,
        DraftSearchTab,
        XpsMergerTab,
        DocumentComparison,
        ObjectRelatedChat,
        TaskRelatedChat,
    }
}
