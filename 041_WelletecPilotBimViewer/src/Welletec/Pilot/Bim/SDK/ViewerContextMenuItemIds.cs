namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// The names of the viewer's own items in the render view's context menu, by which add-ons find
    /// them in the menu they are handed; a report's item is named BuildReportBaseCommand followed
    /// by the report's name.
    /// </summary>
    public static class ViewerContextMenuItemIds
    {
        public const string InvertSelectedClipPlaneCommand = nameof(InvertSelectedClipPlaneCommand);
        public const string CopyMeasureCoordinatesCommand = nameof(CopyMeasureCoordinatesCommand);
        public const string ZoomToFitCommand = nameof(ZoomToFitCommand);
        public const string ZoomToFitSelectedCommand = nameof(ZoomToFitSelectedCommand);
        public const string HideSelectedNodesCommand = nameof(HideSelectedNodesCommand);
        public const string HideAllButSelectedNodeCommand = nameof(HideAllButSelectedNodeCommand);
        public const string ResetHiddenNodesCommand = nameof(ResetHiddenNodesCommand);
        public const string CopyLinkCommand = nameof(CopyLinkCommand);
        public const string ShowIssueItemCommandBase = nameof(ShowIssueItemCommandBase);
        public const string SubShowIssueItemCommand = nameof(SubShowIssueItemCommand);
        public const string BuildReportBaseCommand = nameof(BuildReportBaseCommand);
    }
}
