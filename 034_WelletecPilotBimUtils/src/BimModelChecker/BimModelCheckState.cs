/*
 * Numeric progress state codes for a model check, with -1 marking an unchanged state.
 */
namespace Welletec.Pilot.BimUtils.BimModelChecker
{
    public enum BimModelCheckState
    {
        ProgressStateUnchanged = -1,
        ProgressStateRunning = 5,
        ProgressStateSavingResults = 6
    }
}
