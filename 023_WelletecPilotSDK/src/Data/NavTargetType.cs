namespace Welletec.Pilot.SDK.Data
{
    /// <summary>
    /// What a plug-in's navigation target opens. The client maps its own target types to these one
    /// by one (NavigationProvider); the BIM viewer's handler answers the Navigate kinds.
    /// </summary>
    public enum NavTargetType
    {
        None,
        Object,
        Workflow,
        PrjFile,
        Report,
        NextTask,
        SearchResult,
        Mail,
        Messenger,
        Chat,
        TaskInFilters,
        Navigate,
        NavigateWithAnnotation,
        NavigateToVersion
    }
}
