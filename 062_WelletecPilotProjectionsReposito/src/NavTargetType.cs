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
        WorkingDaysCalendarItem,
        // The names the client's newer callers (NavigationProvider, TabViewModel, TabHostViewModel, the dashboards) use:
        // the kinds of the plug-in SDK's NavTargetType and the tabs' kinds.
        Workflow,
        SearchResult,
        Mail,
        Messenger,
        TaskInFilters,
        OrgunitTasks,
        TasksTab,
        StructureSearchBackRef,
        StructureSearchChildRef,
        Compare,
        Favorites,
        LoadObject,
        // Other names of the kinds above, as the newer callers name them.
        PrjFile = ProjectFile,
        NextTask = Task,
        Tasks = Task,
        Documents = Object,
        Reports = Report,
        Chats = Chat,
        DraftSearch = DraftSearchTab,
        MergeTemporaryObjects = XpsMergerTab,
        WorkingDaysCalendar = WorkingDaysCalendarItem
    }
}
