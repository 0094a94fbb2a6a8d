namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// Append new members at the end; the values are implicit, so inserting one shifts stored
    /// numbers.
    /// </summary>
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
        WorkingDaysCalendarItem
    }
}
