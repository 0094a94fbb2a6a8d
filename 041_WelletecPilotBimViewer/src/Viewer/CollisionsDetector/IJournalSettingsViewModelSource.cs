/*
 * A single InvalidateCommands callback, the same shape as IBimModelCheckerCommandSource.
 */
namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    public interface IJournalSettingsViewModelSource
    {
        void InvalidateCommands();
    }
}
