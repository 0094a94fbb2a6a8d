/*
 * Defines the node type name for collision nodes.
 */
namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    internal class CollisionDetectorConst
    {
        public const string COLLISION_NODE_TYPE = "IfcCollision";
    }
}
