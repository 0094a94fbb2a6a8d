/*
 * Marks a view model that exposes a parameterless Cancel for its data.
 */
namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    public interface IBimModelCheckerCanCancelData
    {
        void Cancel();
    }
}
