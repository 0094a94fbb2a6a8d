/*
 * Scope of an unlock request, as passed to IProjectItemsController.UnlockFiles.
 */
namespace Welletec.Pilot.Client.PilotStorage
{
    public enum UnlockPermition
    {
        SelfAndOthers,
        SelfOnly
    }
}
