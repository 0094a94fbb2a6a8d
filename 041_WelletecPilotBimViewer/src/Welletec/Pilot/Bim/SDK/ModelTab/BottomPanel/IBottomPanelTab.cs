namespace Welletec.Pilot.Bim.SDK.ModelTab.BottomPanel
{
    /// <summary>
    /// A tab of the model tab's bottom panel.
    /// </summary>
    public interface IBottomPanelTab
    {
        string Id { get; }

        string Title { get; }

        bool IsSelected { get; set; }

        bool IsVisible { get; set; }
    }
}
