/*
 * Shared SQL parameter names for BIM database commands. Each one is a string starting with @, so a
 * single constant can name a parameter in both command text and parameter lists. They cover ids, a
 * single revision or a revision range, a limit, data and paths, node geometry fields, and IFC
 * type, name and value.
 */
namespace Welletec.Pilot.BimUtils.Database
{
    public static class BimArguments
    {
        public const string BIM_ID = "@id";
        public const string BIM_OBJECT_ID = "@object_id";
        public const string BIM_REVISION = "@revision";
        public const string BIM_REVISION_FROM = "@revisionFrom";
        public const string BIM_REVISION_TO = "@revisionTo";
        public const string BIM_LIMIT = "@limit";

        public const string BIM_DATA = "@data";
        public const string BIM_PATH = "@path";

        public const string BIM_NODE_ID = "@node_id";
        public const string BIM_REPRESENTATION_ID = "@representation_id";
        public const string BIM_POLYGONAL_FLAG = "@polygonal";
        public const string BIM_TRANSFORMATION = "@transformation";
        public const string BIM_BOUNDS = "@bounds";

        public const string BIM_IFC_TYPE = "@ifc_type";
        public const string BIM_NAME = "@name";
        public const string BIM_VALUE = "@value";
    }
}
