// Stand-in for the C3D geometry kernel's .NET wrapper (namespace Net): the Boolean operation kinds,
// the shell stitching results and the 2D polygon that 037's solid and B-rep converters name. The
// enums are plain values; the polygon's points come from curves the kernel makes, so here it stays
// empty.
using System;

namespace Net
{
    /// <summary>Stand-in for the kernel's Boolean operation kind.</summary>
    public enum OperationType
    {
        NoneSolidOperatopn = 0,
        IntersectionSolid,
        DifferenceSolid,
        UniteSolid,
        SDifference,
        dfBooleanResult
    }

    /// <summary>Stand-in for the kernel's result of stitching faces into a shell.</summary>
    public enum MbeStitchResType
    {
        RES_OK = 0,
        Ok = RES_OK,
        StitchedNotSolid,
        MB_EMPTY,
        MB_FEW,
        MB_INDEF,
        MB_INVDATA,
        MB_BADSHELL
    }

    /// <summary>Stand-in for MbPolygon, a polyline in the plane.</summary>
    public partial class MbPolygon : MbNativeObject
    {
    }

    public partial class MbRevolutionSurface
    {
        public MbRevolutionSurface(MbCurve3D curve, MbAxis3D axis, double angle, bool closed) => throw KernelNotAvailable.Exception();
    }

    public partial class MbSurfaceCurve
    {
        public MbSurfaceCurve(MbSurface surface, MbCurve curve, bool same) => throw KernelNotAvailable.Exception();
    }

    public partial class MbCurve3D
    {
        public void _PointOn(double t, MbCartPoint3D point) => throw KernelNotAvailable.Exception();
    }

    public partial class MbSurface
    {
        public void _PointOn(double u, double v, MbCartPoint3D point) => throw KernelNotAvailable.Exception();
    }

    public partial class MbSolid
    {
        public void CalculateLocalGabarit(MbPlacement3D placement, MbCube cube) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_solid_c
    {
        public static MbResultType ExtrusionSolid(MbSweptData sweptData, MbVector3D direction, MbSolid solid1, MbSolid solid2, bool checkIntersection,
            ExtrusionValues parameters, MbSnameMaker operNames, RparrayMbSnameMaker contoursNames, ref MbSolid result) => throw KernelNotAvailable.Exception();
    }
}
