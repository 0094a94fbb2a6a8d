/*
 * Creates version-matched selectors for collision results and for single collision lookups.
 */
namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    internal interface ICollisionDetectorFactory
    {
        ICollisionResultSelector GetNewResultSelector();
        ICollisionSelector GetNewCollisionSelector();
    }
}
