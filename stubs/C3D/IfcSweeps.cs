// Stand-in for the C3D geometry kernel's .NET wrapper (namespace Net): the swept data, elementary
// solids and sweep operations the IFC parser (037) builds solids with. They need the native kernel
// and throw NotSupportedException here.
using System;
using System.Collections.Generic;

namespace Net
{
    public partial class MbSweptData : MbNativeObject
    {
        public MbSweptData() { }
        /// <summary>
        /// The placement and contour are ignored here, unlike the kernel, which builds planar swept
        /// data from them; GetContours then throws instead of returning the contour.
        /// </summary>
        public MbSweptData(MbPlacement3D placement, MbContour contour) { }
        public void AddData(MbSurface surface, RparrayMbContour contours) => throw KernelNotAvailable.Exception();
    }

    public partial class MbElementarySolidParams : MbNativeObject
    {
        /// <summary>
        /// The shell type and points are ignored here, while the kernel keeps them to build the
        /// box, cylinder or other elementary solid.
        /// </summary>
        public MbElementarySolidParams(ref ElementaryShellType type, StdVectorMbCartPoint3D points, MbSnameMaker names) { }
    }

    public partial class MbElementarySolidResults : MbNativeObject
    {
        public MbElementarySolidResults() { }
        public SptrMbSolid GetResultSolid() => throw KernelNotAvailable.Exception();
    }

    public enum ElementaryShellType
    {
        est_Box,
        est_Pyramid,
        est_Cylinder,
        est_Cone,
        est_Sphere,
    }

    public static partial class action_solid_c
    {
        public static MbResultType ElementarySolid(MbElementarySolidParams parameters, MbElementarySolidResults results) => throw KernelNotAvailable.Exception();
    }

    public partial class MbSweptData
    {
        public MbSurface SetSurface() => throw KernelNotAvailable.Exception();
        public RparrayMbContour GetContours() => throw KernelNotAvailable.Exception();
    }

    public partial class MbRemoveSelfIntParams : MbNativeObject
    {
        public MbRemoveSelfIntParams(double metricEps, double paramEps) { }
    }

    public static partial class action_curve_c
    {
        public static MbResultType RemoveSelfIntersections(MbContour contour, MbRemoveSelfIntParams parameters, StdVectorSptrMbContour result) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_curve3d_c
    {
        public static MbCurve3D DuplicateCurve(MbCurve3D curve, object version) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_point_c
    {
        public static int LineLine(MbLine line1, MbLine line2, MbCartPoint result) => throw KernelNotAvailable.Exception();
    }

    public partial class MbLine
    {
        public MbLine(MbCartPoint p1, MbCartPoint p2) { }
    }

    public partial class MbArc
    {
        public MbArc(MbCartPoint centre, double radius, double angle1, double angle2, int sense) { }
        public MbArc(double a, double b, MbCartPoint centre, double angle) { }
    }

    public partial class MbLineSegment
    {
        public MbLineSegment(double x1, double y1, double x2, double y2) { }
    }

    public partial class MbContour
    {
        public bool IsClosed() => throw KernelNotAvailable.Exception();
        public void FilletTwoSegments(ref long index, double radius) => throw KernelNotAvailable.Exception();
        public void Transform(MbMatrix matrix, object registrator, object version) => throw KernelNotAvailable.Exception();
    }

    public partial class MbCurve3D
    {
        public double GetTMin() => throw KernelNotAvailable.Exception();
        public double GetTMax() => throw KernelNotAvailable.Exception();
        public bool IsClosed() => throw KernelNotAvailable.Exception();
        public bool IsDegenerate(double eps) => throw KernelNotAvailable.Exception();
        public bool IsStraight() => throw KernelNotAvailable.Exception();
        public bool IsTouch(double eps) => throw KernelNotAvailable.Exception();
        public MbCartPoint3D PointOn(ref double t) => throw KernelNotAvailable.Exception();
        public void Inverse(object registrator) => throw KernelNotAvailable.Exception();
    }

}
