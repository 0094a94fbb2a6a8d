/*
 * Names the phases a clean queue reports through State: idle, cleaning or deleting.
 */
namespace Welletec.Pilot.ClientCore
{
    public enum CleanState
    {
        None,
        Cleaning,
        Deleting
    }
}
