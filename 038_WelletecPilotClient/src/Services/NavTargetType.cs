/*
 * Lists the kinds of navigation target or tab, with None as the zero default.
 */
namespace Welletec.Pilot.Client.Services
{
    using System;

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
        TaskRelatedChat
    }
}
