using Net;
using Xbim.Common.Geometry;

namespace Welletec.Pilot.Bim.ParserIfc
{
    /// <summary>
    /// A converted solid with its bounding box (in the solid's own coordinates) and the
    /// transformation that places it; openings are subtracted from a solid in this form.
    /// </summary>
    public class BimSolidInfo
    {
        public BimSolidInfo(MbSolid solid, XbimRect3D bBox, XbimMatrix3D transformation)
        {
            Solid = solid;
            BBox = bBox;
            Transformation = transformation;
        }

        public MbSolid Solid { get; }

        public XbimRect3D BBox { get; }

        public XbimMatrix3D Transformation { get; }
    }
}
