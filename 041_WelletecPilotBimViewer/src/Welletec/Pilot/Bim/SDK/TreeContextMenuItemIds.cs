namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// The names of the viewer's own items in the model tree's context menu, by which add-ons find
    /// them in the menu they are handed.
    /// </summary>
    public static class TreeContextMenuItemIds
    {
        public const string ZoomToFitCommand = nameof(ZoomToFitCommand);
        public const string ZoomToFitSelectedCommand = nameof(ZoomToFitSelectedCommand);
        public const string HideSelectedNodesCommand = nameof(HideSelectedNodesCommand);
        public const string ShowSelectedNodesCommand = nameof(ShowSelectedNodesCommand);
        public const string IsolateSelectedCommand = nameof(IsolateSelectedCommand);
        public const string ResetHiddenNodesCommand = nameof(ResetHiddenNodesCommand);
        public const string CopyLinkCommand = nameof(CopyLinkCommand);
        public const string OpenSourceFileLocationCommand = nameof(OpenSourceFileLocationCommand);
        public const string RebuildModelPartsCommand = nameof(RebuildModelPartsCommand);
        public const string UnloadSelectedNodesCommand = nameof(UnloadSelectedNodesCommand);
        public const string LoadSelectedNodesCommand = nameof(LoadSelectedNodesCommand);
    }
}
