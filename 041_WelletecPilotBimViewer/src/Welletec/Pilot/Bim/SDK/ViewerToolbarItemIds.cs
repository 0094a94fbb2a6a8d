namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// The names of the viewer's own toolbar items, by which add-ons find them in the toolbars they
    /// are handed.
    /// </summary>
    public static class ViewerToolbarItemIds
    {
        public const string BimCameraLinkRootFolder = nameof(BimCameraLinkRootFolder);
        public const string BimCameraChangeRootFolder = nameof(BimCameraChangeRootFolder);
        public const string BimCameraUnlinkRootFolder = nameof(BimCameraUnlinkRootFolder);
    }
}
