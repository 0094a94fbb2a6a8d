namespace Welletec.Pilot.Bim.SDK.ModelTab.SidebarTab
{
    /// <summary>
    /// The ids of the viewer's own side-bar tabs, by which add-ons and the viewer find them.
    /// </summary>
    public static class SidebarTabIds
    {
        public const string StylesTab = nameof(StylesTab);
        public const string StylesManagerTab = nameof(StylesManagerTab);
        public const string ViewPointsTab = nameof(ViewPointsTab);
        public const string CollisionsDetectorTab = nameof(CollisionsDetectorTab);
        public const string SearchSetsTab = nameof(SearchSetsTab);
        public const string BimModelCheckerTab = nameof(BimModelCheckerTab);
        public const string BimCameraTab = nameof(BimCameraTab);
        public const string ModelChatTab = nameof(ModelChatTab);
    }
}
