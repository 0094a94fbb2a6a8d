// Stand-in for the C3D geometry kernel's .NET wrapper (namespace Net): the curves and surfaces the
// IFC parser (037) reads and converts. They are kernel objects: every operation on them needs the
// native kernel and throws NotSupportedException here.
using System;
using System.Collections.Generic;

namespace Net
{
    public partial class MbCurve3D : MbNativeObject
    {
        public MbSpaceItem GetMbSpaceItem() => throw KernelNotAvailable.Exception();
        public MbCartPoint3D GetLimitPoint(int linktype) => throw KernelNotAvailable.Exception();
        public MbCurve3D GetMbCurve3D() => this;
    }

    public partial class MbPolyCurve3D : MbCurve3D
    {
        public void GetBasisPoints(MbControlData3D data) => throw KernelNotAvailable.Exception();
    }

    public partial class MbPolyline3D : MbPolyCurve3D
    {
        /// <summary>
        /// The kernel builds the 3D polyline from the planar polyline set in the given placement.
        /// Here both arguments are ignored and, unlike the other members, the constructor does not
        /// throw. An object made this way therefore holds no geometry and fails only at its first
        /// kernel call.
        /// </summary>
        public MbPolyline3D(MbPolyline polyline, MbPlacement3D placement) { }
        public static MbPolyline3D CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
        public ulong GetSegmentsCount() => throw KernelNotAvailable.Exception();
        public MbPolyCurve3D GetMbPolyCurve3D() => this;
    }

    public partial class MbNurbs3D : MbPolyCurve3D
    {
        public static MbNurbs3D CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
        public static MbNurbs3D Create(MbNurbs nurbs, MbPlacement3D placement) => throw KernelNotAvailable.Exception();
        public MbPolyCurve3D GetMbPolyCurve3D() => this;
        public bool IsClosed() => throw KernelNotAvailable.Exception();
        public ulong GetDegree() => throw KernelNotAvailable.Exception();
        public ulong GetKnotsCount() => throw KernelNotAvailable.Exception();
        public double GetKnot(ulong index) => throw KernelNotAvailable.Exception();
        public ulong GetWeightsCount() => throw KernelNotAvailable.Exception();
        public double GetWeight(ulong index) => throw KernelNotAvailable.Exception();
        public double GetTMin() => throw KernelNotAvailable.Exception();
        public double GetTMax() => throw KernelNotAvailable.Exception();
    }

    public partial class MbArc3D : MbCurve3D
    {
        public static MbArc3D CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
        public MbPlacement3D GetPlacement() => throw KernelNotAvailable.Exception();
        public double GetRadiusA() => throw KernelNotAvailable.Exception();
        public double GetRadiusB() => throw KernelNotAvailable.Exception();
        public double GetTrim1() => throw KernelNotAvailable.Exception();
        public double GetTrim2() => throw KernelNotAvailable.Exception();
    }

    public partial class MbLineSegment3D : MbCurve3D
    {
        /// <summary>
        /// As with the polyline above, the segment and placement are ignored here, whereas the
        /// kernel uses them to place the planar segment in space.
        /// </summary>
        public MbLineSegment3D(MbLineSegment segment, MbPlacement3D placement) { }
    }

    public partial class MbContourOnSurface : MbCurve3D
    {
        public MbContour GetContour() => throw KernelNotAvailable.Exception();
    }

    public partial class MbContourOnPlane : MbContourOnSurface
    {
        public static MbContourOnPlane CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
        public MbPlane GetPlane() => throw KernelNotAvailable.Exception();
        public MbContourOnSurface GetMbContourOnSurface() => this;
    }

    public partial class MbControlData3D : MbNativeObject
    {
        public MbControlData3D() { }
        public ulong Count() => throw KernelNotAvailable.Exception();
        public void GetPoint(ulong index, MbCartPoint3D point) => throw KernelNotAvailable.Exception();
    }

    public partial class MbLineSegment : MbCurve
    {
        public static MbLineSegment CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
    }

    public partial class MbPolyline : MbCurve
    {
        public static MbPolyline CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
    }

    public partial class MbArc : MbCurve
    {
        public static MbArc CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
    }

    public partial class MbNurbs : MbCurve
    {
        public static MbNurbs CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
    }

    public partial class MbSweptSurface : MbSurface
    {
        public MbCurve3D GetCurve() => throw KernelNotAvailable.Exception();
    }

    public partial class MbExtrusionSurface : MbSweptSurface
    {
        public static MbExtrusionSurface CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
        public MbSweptSurface GetMbSweptSurface() => this;
        public MbVector3D GetDirection() => throw KernelNotAvailable.Exception();
    }

    public partial class MbRevolutionSurface : MbSweptSurface
    {
        public static MbRevolutionSurface CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
        public MbSweptSurface GetMbSweptSurface() => this;
        public MbAxis3D GetAxis() => throw KernelNotAvailable.Exception();
    }

    public partial class MbCylinderSurface : MbSurface
    {
        public static MbCylinderSurface CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
        public void GetAxisPoint(int index, MbCartPoint3D point) => throw KernelNotAvailable.Exception();
        public double GetRadius() => throw KernelNotAvailable.Exception();
    }

    public partial class MbSplineSurface : MbSurface
    {
        public static MbSplineSurface CreateByNative(IntPtr native, MbNativeObject owner) => throw KernelNotAvailable.Exception();
        public bool IsUClosed() => throw KernelNotAvailable.Exception();
        public bool IsVClosed() => throw KernelNotAvailable.Exception();
        public ulong GetUDegree() => throw KernelNotAvailable.Exception();
        public ulong GetVDegree() => throw KernelNotAvailable.Exception();
        public ulong GetKnotsCount(bool u) => throw KernelNotAvailable.Exception();
        public double GetKnot(bool u, ulong index) => throw KernelNotAvailable.Exception();
        public ulong GetWeightsLines() => throw KernelNotAvailable.Exception();
        public ulong GetWeightsColumns() => throw KernelNotAvailable.Exception();
        public void GetBasisPoints(MbControlData3D data) => throw KernelNotAvailable.Exception();
        public double GetWeight(long line, long column) => throw KernelNotAvailable.Exception();
    }

    public partial class MbAxis3D : MbNativeObject
    {
        public MbCartPoint3D GetOrigin() => throw KernelNotAvailable.Exception();
        public MbVector3D GetAxisZ() => throw KernelNotAvailable.Exception();
    }

    public partial class MbSpaceItem
    {
        public MbeSpaceType IsA() => throw KernelNotAvailable.Exception();
        public MbSpaceItem Duplicate() => throw KernelNotAvailable.Exception();
    }

    public partial class MbPlaneItem
    {
        public MbePlaneType IsA() => throw KernelNotAvailable.Exception();
    }

    public partial class MbSurface
    {
        public bool GetPlanePlacement(MbPlacement3D placement) => throw KernelNotAvailable.Exception();
    }

    public enum MbePlaneType
    {
        pt_Undefined,
        pt_Plane,
        vt_segment,
        vt_polyline,
        vt_arc3,
        vt_nurbs,
    }

}
