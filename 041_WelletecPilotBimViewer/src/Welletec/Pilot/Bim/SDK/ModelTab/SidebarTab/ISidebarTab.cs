namespace Welletec.Pilot.Bim.SDK.ModelTab.SidebarTab
{
    /// <summary>
    /// A tab of the model tab's side bar.
    /// </summary>
    public interface ISidebarTab
    {
        string Id { get; }

        string Title { get; }

        bool IsSelected { get; set; }

        bool IsVisible { get; set; }
    }
}
