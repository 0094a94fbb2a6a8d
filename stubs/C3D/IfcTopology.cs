// Stand-in for the C3D geometry kernel's .NET wrapper (namespace Net): the topology (vertices,
// edges, loops, faces, shells), regions, grids and projections the IFC parser's B-rep code (037)
// uses. They are kernel objects: operations on them need the native kernel and throw
// NotSupportedException here.
using System;
using System.Collections.Generic;

namespace Net
{
    public partial class MbCurve3D
    {
        public MbContour3D AsMbContour3D() => throw KernelNotAvailable.Exception();
        public MbSurfaceCurve AsSurfaceCurve() => throw KernelNotAvailable.Exception();
        public void GetPointsByEvenParamDelta(int count, StdVectorMbCartPoint3D points) => throw KernelNotAvailable.Exception();
        public static MbCurve3D CreateByNative(IntPtr native, MbNativeObject owner, bool addRef) => throw KernelNotAvailable.Exception();
    }

    public partial class MbSurfaceCurve
    {
        public MbCurve GetCurve() => throw KernelNotAvailable.Exception();
    }

    public partial class MbContour
    {
        public MbRect GetGabarit() => throw KernelNotAvailable.Exception();
        public int GetSense() => throw KernelNotAvailable.Exception();
        public void SetSense(int sense) => throw KernelNotAvailable.Exception();
        public void Move(MbVector to, object registrator, object version) => throw KernelNotAvailable.Exception();
        public void SegmentsAdd(MbCurve segment, bool calculateParameters = true) => throw KernelNotAvailable.Exception();
    }

    public partial class MbContour3D
    {
        public void SegmentsAdd(MbCurve3D segment, bool calculateParameters) => throw KernelNotAvailable.Exception();
    }

    public partial class MbCurve
    {
        public MbPlaneItem Duplicate(object registrator) => throw KernelNotAvailable.Exception();
    }

    public partial class MbSurface
    {
        public MbSpaceItem Duplicate(object registrator) => throw KernelNotAvailable.Exception();
        public MbAxis3D GetAxis() => throw KernelNotAvailable.Exception();
        public MbSweptSurface GetMbSweptSurface() => throw KernelNotAvailable.Exception();
        public double GetUPeriod() => throw KernelNotAvailable.Exception();
        public double GetVPeriod() => throw KernelNotAvailable.Exception();
        public bool IsPlanar(double accuracy) => throw KernelNotAvailable.Exception();
        public bool IsPlaneData() => throw KernelNotAvailable.Exception();
        public bool IsUPeriodic() => throw KernelNotAvailable.Exception();
        public bool IsVPeriodic() => throw KernelNotAvailable.Exception();
    }

    public partial class MbPlane
    {
        /// <summary>
        /// Unlike the other constructors here, which only ignore their arguments, this one throws;
        /// the kernel builds the plane through the three points.
        /// </summary>
        public MbPlane(MbCartPoint3D p0, MbCartPoint3D p1, MbCartPoint3D p2) => throw KernelNotAvailable.Exception();
        public MbSurface AsMbSurface() => this;
        public double DistanceToPoint(MbCartPoint3D point) => throw KernelNotAvailable.Exception();
        public bool GetPointProjection(MbCartPoint3D point, bool ext, ref double u, ref double v, bool onPlane, object version) => throw KernelNotAvailable.Exception();
        public void Normal(ref double u, ref double v, MbVector3D normal) => throw KernelNotAvailable.Exception();
    }

    public partial class MbSpaceItem
    {
        public MbSpaceItem Duplicate(object registrator) => throw KernelNotAvailable.Exception();
        public void Transform(MbMatrix3D matrix, object registrator) => throw KernelNotAvailable.Exception();
    }

    public partial class MbExactGrid
    {
        public void AddPoint(MbCartPoint3D point) => throw KernelNotAvailable.Exception();
    }

    public partial class MbFace
    {
        /// <summary>
        /// The surface and sense are ignored here, while the kernel's face keeps them.
        /// </summary>
        public MbFace(MbSurface surface, bool sense) { }
        public void AddLoop(MbLoop loop) => throw KernelNotAvailable.Exception();
        public void UpdateSurfaceBounds(bool curveBoundedOnly) => throw KernelNotAvailable.Exception();
    }

    public partial class MbFaceShell
    {
        public void AddFace(MbFace face) => throw KernelNotAvailable.Exception();
        public bool CheckClosed(bool checkChangedOnly) => throw KernelNotAvailable.Exception();
        public MbFaceShell Duplicate(object registrator) => throw KernelNotAvailable.Exception();
    }

    public partial class MbLine3D
    {
        public MbLine3D() { }
        /// <summary>
        /// Both points are ignored here, while the kernel builds the line through them; Init throws
        /// instead of setting them.
        /// </summary>
        public MbLine3D(MbCartPoint3D p1, MbCartPoint3D p2) { }
        public void Init(MbCartPoint3D p1, MbCartPoint3D p2) => throw KernelNotAvailable.Exception();
    }

    public partial class MbLoop
    {
        public MbLoop() { }
        public void AddEdge(MbOrientedEdge edge) => throw KernelNotAvailable.Exception();
    }

    public partial class MbRegion
    {
        public ThreeStates GetCorrectState() => throw KernelNotAvailable.Exception();
        public bool SetCorrect() => throw KernelNotAvailable.Exception();
    }

    public enum ThreeStates
    {
        ts_negative = -1,
        ts_neutral = 0,
        ts_positive = 1,
        True = ts_positive,
        False = ts_negative,
    }

    public enum MbeCurveBuildType
    {
        Auto = 0,
        smooth,
    }

    public partial class MbVertex
    {
        /// <summary>
        /// The point is ignored here, unlike the kernel, whose vertex holds it.
        /// </summary>
        public MbVertex(MbCartPoint3D point) { }
    }

    public partial class MbCurveEdge
    {
        public MbCurveEdge(MbVertex begin, MbVertex end, MbSurfaceIntersectionCurve curve, bool sense) { }
    }

    public partial class MbOrientedEdge
    {
        public MbOrientedEdge(MbCurveEdge edge, bool orientation) { }
    }

    public partial class MbSurfaceIntersectionCurve : MbCurve3D
    {
        /// <summary>
        /// Every argument is ignored here, unlike the kernel, which builds the curve from the two
        /// surfaces and their parameter curves.
        /// </summary>
        public MbSurfaceIntersectionCurve(MbSurface surface1, MbCurve curve1, MbSurface surface2, MbCurve curve2, MbeCurveBuildType buildType, bool same, bool proceed, object version = null) { }
    }

    public partial class MbPlanarGrid : MbNativeObject
    {
        public MbPlanarGrid() { }
    }

    public static partial class mesh_plane_grid_c
    {
        public static void TriangulateRegion(MbRegion region, int sag, MbPlanarGrid grid) => throw KernelNotAvailable.Exception();
    }

    public static partial class region_c
    {
        public static bool GetCorrectRegions(RparrayMbContour contours, bool sameContours, RparrayMbRegion regions) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_point_c
    {
        public static void CurveCurveIntersection(MbCurve3D curve1, MbCurve3D curve2, SarrayDouble t1, SarrayDouble t2, double accuracy, object version) => throw KernelNotAvailable.Exception();
        public static void IntersectTwoCurves(MbCurve curve1, MbCurve curve2, SarrayMbCrossPoint points, bool mutualSelf, double accuracy, bool touchInclude) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_surface_curve_c
    {
        public static MbResultType CurveProjection(MbSurface surface, MbCurve3D curve, object direction, bool createExact, bool truncate, StdVectorSptrMbCurve3D result) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_solid_c
    {
        public static MbSolid CreateSolid(MbFaceShell shell, MbSnameMaker names) => throw KernelNotAvailable.Exception();
    }

    public partial class MbPlanarGrid
    {
        public ulong GetTrianglesCount() => throw KernelNotAvailable.Exception();
        public void GetTriangle(ulong index, ref ulong p0, ref ulong p1, ref ulong p2) => throw KernelNotAvailable.Exception();
    }

    public partial class MbPlane
    {
        public static MbPlane CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
    }

}
