/*
 * Two parameterless notifications, one for selection changes and one for view invalidation.
 */
namespace Welletec.Pilot.BimViewer.Viewer.BimStyles
{
    public interface IBimStylesEditViewModelCommandSource
    {
        void OnSelectionChanged();
        void InvalidateView();
    }
}
