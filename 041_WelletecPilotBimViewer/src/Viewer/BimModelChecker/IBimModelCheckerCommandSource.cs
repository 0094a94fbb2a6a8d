/*
 * Passed as parent to IBimModelCheckerService.CreateModelCheckSearchSet. Its only member is
 * InvalidateCommands.
 */
namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    public interface IBimModelCheckerCommandSource
    {
        void InvalidateCommands();
    }
}
