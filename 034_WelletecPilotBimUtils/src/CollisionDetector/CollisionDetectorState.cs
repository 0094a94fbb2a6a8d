/*
 * Collision detection progress codes: 3 to 6 cover building solids, tree, running and saving; -1
 * means unchanged.
 */
namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    public enum CollisionDetectorState
    {
        ProgressStateUnchanged = -1,
        ProgressStateBuildingSolids = 3,
        ProgressStateBuildingTree = 4,
        ProgressStateRunning = 5,
        ProgressStateSavingResults = 6
    }
}
