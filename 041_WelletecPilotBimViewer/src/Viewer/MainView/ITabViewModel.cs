/*
 * One parameterless request to select the default right-panel tab.
 */
namespace Welletec.Pilot.BimViewer.Viewer.MainView
{
    public interface ITabViewModel
    {
        void SelectDefaultRightPanelTab();
    }
}
