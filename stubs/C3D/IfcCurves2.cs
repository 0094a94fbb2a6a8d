// Stand-in for the C3D geometry kernel's .NET wrapper (namespace Net): more curves, contours and
// curve operations the IFC parser (037) uses. They are kernel objects: operations on them need the
// native kernel and throw NotSupportedException here.
using System;
using System.Collections.Generic;

namespace Net
{
    public partial class MbCurve
    {
        public MbCurve AsMbCurve() => this;
        public MbCurve GetMbCurve() => this;
        public MbContour AsMbContour() => throw KernelNotAvailable.Exception();
        public MbOffsetCurve AsMbOffsetCurve() => throw KernelNotAvailable.Exception();
        public MbReparamCurve AsMbReparamCurve() => throw KernelNotAvailable.Exception();
        public void GetStartPoint(MbCartPoint point) => throw KernelNotAvailable.Exception();
        public void GetEndPoint(MbCartPoint point) => throw KernelNotAvailable.Exception();
        public double GetParamLength() => throw KernelNotAvailable.Exception();
        public void Inverse(object transaction) => throw KernelNotAvailable.Exception();
        public MbCurve InverseDuplicate() => throw KernelNotAvailable.Exception();
        public double PointProjection(MbCartPoint point) => throw KernelNotAvailable.Exception();
        public MbCurve Trimmed(double t1, double t2, int sense, bool saveParamLength = true) => throw KernelNotAvailable.Exception();
    }

    public partial class MbContour : MbCurve
    {
        public MbContour() { }
        public void InitClosed(bool closed) => throw KernelNotAvailable.Exception();
        public bool AddSegment(MbCurve segment) => throw KernelNotAvailable.Exception();
        public bool CheckClosed(double eps) => throw KernelNotAvailable.Exception();
        public bool IsSelfIntersect(double eps, bool checkTouches = false) => throw KernelNotAvailable.Exception();
    }

    public partial class MbLineSegment : MbCurve
    {
        /// <summary>
        /// The kernel makes the segment from p1 to p2. This stub ignores both points and does not
        /// throw, so the object exists but carries no endpoints.
        /// </summary>
        public MbLineSegment(MbCartPoint p1, MbCartPoint p2) { }
    }

    public partial class MbArc : MbCurve
    {
        public static MbArc Create(MbCartPoint p1, MbCartPoint p2, MbCartPoint p3) => throw KernelNotAvailable.Exception();
    }

    public partial class MbLine : MbCurve
    {
        /// <summary>
        /// The point and direction are ignored here, while the kernel's line passes through the
        /// point along the direction.
        /// </summary>
        public MbLine(MbCartPoint point, MbVector direction) { }
    }

    public partial class MbOffsetCurve : MbCurve
    {
        public MbOffsetCurve(MbCurve basis, double distance, bool same) { }
        public MbCurve GetBasisCurve() => throw KernelNotAvailable.Exception();
        public double GetDistance() => throw KernelNotAvailable.Exception();
    }

    public partial class MbReparamCurve : MbCurve
    {
        public MbReparamCurve(MbCurve basis, double tMin, double tMax) { }
        public MbCurve GetBasisCurve() => throw KernelNotAvailable.Exception();
    }

    public partial class MbCurve3D
    {
        public MbCurve3D AsMbCurve3D() => this;
        public MbReparamCurve3D AsMbReparamCurve3D() => throw KernelNotAvailable.Exception();
        public MbOffsetCurve3D AsMbOffsetCurve3D() => throw KernelNotAvailable.Exception();
        public void Inverse() => throw KernelNotAvailable.Exception();
        public MbCurve3D InverseDuplicate() => throw KernelNotAvailable.Exception();
        public bool IsPeriodic() => throw KernelNotAvailable.Exception();
        public double GetParamLength() => throw KernelNotAvailable.Exception();
        public double GetMetricLength() => throw KernelNotAvailable.Exception();
        public double DistanceToPoint(MbCartPoint3D point) => throw KernelNotAvailable.Exception();
        public bool NearPointProjection(MbCartPoint3D point, ref double t, bool ext) => throw KernelNotAvailable.Exception();
        public MbCurve3D Trimmed(double t1, double t2, int sense, bool saveParamLength = true) => throw KernelNotAvailable.Exception();
    }

    public partial class MbContour3D : MbCurve3D
    {
        public void AddSegment(MbCurve3D segment, bool same, object version = null) => throw KernelNotAvailable.Exception();
        public void SegmentsAdd(MbCurve3D segment) => throw KernelNotAvailable.Exception();
        public ulong GetSegmentsCount() => throw KernelNotAvailable.Exception();
        public MbCurve3D GetSegment(ulong index) => throw KernelNotAvailable.Exception();
        public static MbContour3D CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
    }

    public partial class MbLine3D : MbCurve3D
    {
        public static MbLine3D CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
    }

    public partial class MbLineSegment3D : MbCurve3D
    {
        /// <summary>
        /// Both points are ignored, unlike the kernel, which builds the segment between them.
        /// </summary>
        public MbLineSegment3D(MbCartPoint3D p1, MbCartPoint3D p2) { }
        public static MbLineSegment3D CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
    }

    public partial class MbSurfaceCurve : MbCurve3D
    {
        public static MbSurfaceCurve CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
    }

    public partial class MbTrimmedCurve3D : MbCurve3D
    {
        public static MbTrimmedCurve3D CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
        public MbCurve3D GetBasisCurve() => throw KernelNotAvailable.Exception();
    }

    public partial class MbReparamCurve3D : MbCurve3D
    {
        public MbReparamCurve3D(MbCurve3D basis, double tMin, double tMax) { }
        public MbCurve3D GetBasisCurve() => throw KernelNotAvailable.Exception();
    }

    public partial class MbOffsetCurve3D : MbCurve3D
    {
        public MbOffsetCurve3D(MbCurve3D basis, MbVector3D offset, bool useParams, bool same, object version) { }
        public MbCurve3D GetBasisCurve() => throw KernelNotAvailable.Exception();
        public MbVector3D GetOffsetVector() => throw KernelNotAvailable.Exception();
    }

    public partial class MbArc3D
    {
        public static MbArc3D Create(MbCartPoint3D p1, MbCartPoint3D p2, MbCartPoint3D p3, int n, bool closed) => throw KernelNotAvailable.Exception();
    }

    public partial class MbPolyCurve3D
    {
        public ulong GetPointsCount() => throw KernelNotAvailable.Exception();
    }

    public partial class MbFace
    {
        public MbFace DataDuplicate(object registrator) => throw KernelNotAvailable.Exception();
    }

    public partial class MbFaceShell
    {
        public MbFaceShell(MbFace face) { }
    }

    public partial class MbSolid
    {
        public MbSolid(MbFaceShell shell, MbCreator creator) { }
    }

    public static partial class Math
    {
        public static object DefaultMathVersion() => null;
    }

    public static partial class action_solid_c
    {
        public static MbResultType UnionSolid(RparrayMbSolid solids, MbeCopyMode copyMode, bool checkIntersect, MbSnameMaker names, bool mergeFaces, ref MbSolid result, RparrayMbSolid notGluedSolids) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_point_c
    {
        public static void CurveSelfIntersect(MbCurve curve, double metricEps, double paramEps, SarrayDouble t1, SarrayDouble t2) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_curve_c
    {
        public static MbResultType NurbsCurve(SarrayMbCartPoint points, SarrayDouble weights, ulong degree, SarrayDouble knots, bool closed, ref MbCurve result) => throw KernelNotAvailable.Exception();
        public static MbResultType SplineCurve(SarrayMbCartPoint points, bool closed, MbePlaneType type, ref MbCurve result) => throw KernelNotAvailable.Exception();
        public static MbResultType ChangeFirstPoint(MbCurve curve, MbCartPoint point) => throw KernelNotAvailable.Exception();
        public static MbResultType ChangeLastPoint(MbCurve curve, MbCartPoint point) => throw KernelNotAvailable.Exception();
    }

    public static partial class contour_graph_c
    {
        public static MbResultType RemoveContourGaps(MbContour contour, double accuracy, bool canInsert, bool canReplace) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_curve3d_c
    {
        public static MbResultType AddCurveToContour(MbCurve3D curve, MbCurve3D contour, bool toEnd) => throw KernelNotAvailable.Exception();
        public static MbResultType CreateContour(MbCurve3D curve, ref MbContour3D result) => throw KernelNotAvailable.Exception();
        public static MbResultType Line(MbCartPoint3D p1, MbCartPoint3D p2, ref MbCurve3D result) => throw KernelNotAvailable.Exception();
        public static MbResultType SplineCurve(SarrayMbCartPoint3D points, bool closed, MbeSpaceType type, ref MbCurve3D result) => throw KernelNotAvailable.Exception();
        public static MbResultType NurbsCurve(SarrayMbCartPoint3D points, SarrayDouble weights, ulong degree, SarrayDouble knots, bool closed, ref MbCurve3D result) => throw KernelNotAvailable.Exception();
    }

    public partial class MbAxis3D
    {
        /// <summary>
        /// The origin and axis are ignored here. The kernel's axis keeps them and returns them from
        /// GetOrigin and GetAxisZ, which throw in this stub.
        /// </summary>
        public MbAxis3D(MbCartPoint3D origin, MbVector3D axis) { }
    }

    public partial class MbArc
    {
        public MbArc(double radius) { }
        public MbArc(double a, double b, MbPlacement placement) { }
    }

    public partial class MbArc3D
    {
        public MbArc3D(MbArc arc, MbPlacement3D placement) { }
        public MbArc3D(MbPlacement3D placement, double a, double b, double angle) { }
    }

    public partial class MbLine3D
    {
        public MbLine3D(MbCartPoint3D point, MbVector3D direction) { }
    }

    public partial class MbPolyline3D
    {
        /// <summary>
        /// The points and the closed flag are ignored here, while the kernel's polyline runs
        /// through the given points.
        /// </summary>
        public MbPolyline3D(SarrayMbCartPoint3D points, bool closed) { }
    }

}
