namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// What the scene finds under the mouse: the kind of object, its ids, and where the ray hit
    /// it.
    /// </summary>
    public class MousePosIntersect
    {
        /// <summary>
        /// The kinds of scene objects a ray can hit. The renderer numbers them 1 to 11 (one bit
        /// each on its side); None is no hit. The upper-case names are other names of the same
        /// kinds.
        /// </summary>
        public enum ObjectType
        {
            None = 0,
            ViewableObject = 1,
            StEntity = 2,
            TouchPoint = 3,
            Measurement = 4,
            ClipPlane = 5,
            ClipBox = 6,
            RealViewObject = 7,
            ModelPartArrow = 8,
            ViewCubeButton = 9,
            UnloadedModelPart = 10,
            OBJECT_CONSTRUCTOR = 11,

            MESH = ViewableObject,
            TOUCH_POINT = TouchPoint,
            MEASUREMENT = Measurement
        }

        public ObjectType Type { get; set; }

        /// <summary>
        /// The id of the hit touch point, clip plane, clip box, real view object, measurement tool
        /// or view cube button.
        /// </summary>
        public uint Id { get; set; }

        /// <summary>
        /// The point of a hit measurement tool.
        /// </summary>
        public int Id2 { get; set; }

        /// <summary>
        /// The element hit, for a model object.
        /// </summary>
        public IfcNodeId NodeId { get; set; }

        public Point3dfm Coordinate { get; set; }

        public Point3dfm Normal { get; set; }

        /// <summary>
        /// The hit point relative to the hit element's model part.
        /// </summary>
        public Point3dfm NodeRelativePos { get; set; }

        /// <summary>
        /// Distance from the camera to the hit point.
        /// </summary>
        public float Distance { get; set; }
    }
}
