/*
 * Holds the type names for proxy nodes. The obsolete one points callers to per-file types for
 * every format except IFC.
 */
namespace Welletec.Pilot.BimUtils
{
    public static class BimProxyTypes
    {
        public const string BIM_OTHERS_NODE = "OthersNode";

        [System.Obsolete("Use each file specific type for solids, point clouds or others, except ifc")]
        public const string BIM_OTHER_3D_MODEL_TYPE = "Other3DModel";

        public const string BIM_IFC_COLLISION = "IfcCollision";

        public const string BIM_POINT_CLOUD = "PointCloud";
    }
}
