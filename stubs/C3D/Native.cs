// Stand-in for the C3D geometry kernel's .NET wrapper (namespace Net): the base of the wrapper's
// objects. The native kernel is not available here: every object that would hold a kernel
// object holds none (IsNullNative), and kernel operations throw KernelNotAvailable.Exception().
using System;

namespace Net
{
    /// <summary>
    /// Stand-in for the wrapper's base of native objects: each object converts to its native handle,
    /// which here is a number unique to the object (the callers key dictionaries by it).
    /// </summary>
    public class NetBase
    {
        public bool IsNullNative => true;

        private static long _lastHandle;
        private readonly nint _handle = (nint)System.Threading.Interlocked.Increment(ref _lastHandle);

        public static implicit operator nint(NetBase item) => item?._handle ?? 0;
    }

    internal static class KernelNotAvailable
    {
        public static NotSupportedException Exception() =>
            new NotSupportedException("The C3D geometry kernel is not available here.");
    }

    /// <summary>Stand-in for the wrapper's base of native kernel objects.</summary>
    public class MbNativeObject : NetBase, IDisposable
    {
        public IntPtr Downcast(CstTypes type) => throw KernelNotAvailable.Exception();
        public IntPtr Downcast() => throw KernelNotAvailable.Exception();

        public void Dispose()
        {
        }
    }

    /// <summary>Stand-in for the kernel's native type codes used by Downcast.</summary>
    public enum CstTypes
    {
        MB_EXACT_GRID,
        MB_FLOAT_GRID,
        MB_EXACT_POLYGON3D,
        MB_FLOAT_POLYGON3D,
        MB_EXACT_APEX3D,
        MB_FLOAT_APEX3D,
        assembly_type,
        instance_type,
        MbSurface,
        MbRevolutionSurface,
        MbCylinderSurface,
        MbSplineSurface,
        MbExtrusionSurface,
        MbPolyline3D,
        MbArc3D,
        MbNurbs3D,
        MbContourOnPlane,
        MbLineSegment,
        MbPolyline,
        MbArc,
        MbNurbs,
        MB_RT_MBLINE3D,
        MB_RT_MBSURFACECURVE,
        MB_RT_MBPOLYLINE3D,
        MB_RT_MBARC3D,
        MB_RT_MBCONTOUR3D,
        MB_RT_MBLINESEGMENT3D,
        MB_RT_MBTRIMMEDCURVE3D,
        MbCurve3D,
        NewSurfacePlane,
        c3_plane
    }

    /// <summary>Stand-in for the kernel's operation result codes.</summary>
    public enum MbResultType
    {
        rt_Ok = 0,
        rt_Success = rt_Ok,
        rt_Error,
        rt_NonIntersected,
        rt_InternalWarning,
        rt_InconsistentInput,
        rt_NoIntersect,
        rt_CantCreateAxis,
        rt_SolidCuttingLastTess,
        rtNone = rt_Ok,
        mrOK = rt_Ok,
        Ok = rt_Ok,
        mrOk = rt_Ok,
        result_ok = rt_Ok,
        MB_OK = rt_Ok,
        mrNoIntersect = rt_NoIntersect,
        mrSolidIsEmpty = 100,
        mrOperationProduceNonClosedResult,
        MB_MathBasedTermination,
        MB_TOO_SMALL_DATA
    }

    /// <summary>Stand-in for the kernel's geometric object types (the values the callers name).</summary>
    public enum MbeSpaceType
    {
        st_Undefined = 0,
        space_line_segment,
        space_polyline,
        space_arc3d,
        space_nurbs3d,
        space_contour_on_plane,
        space_plane,
        space_revolution,
        space_cylinder,
        space_spline,
        space_extrusion,
        c3d_line,
        c3d_surfaceCurve,
        c3d_polyline,
        c3d_arc,
        c3d_contour,
        c3d_line_segment,
        c3d_trimmedCurve,
        st_Nurbs3D,
        surface_curve = c3d_surfaceCurve,
        st_SurfaceCurve = c3d_surfaceCurve,
        c3d_instance = 506,
        c3d_assembly = 507
    }

    public enum MbeStepType
    {
        MB_STEP_TYPE_HEIGHT = 1
    }

    public enum MbeMultithreadedMode
    {
        mtm_Off = 0,
        mtm_SafeItems = 2
    }

    public enum MbeCopyMode
    {
        cm_Same = 0,
        cm_KeepHistory = 1,
        cm_KeepSurface = 2,
        cm_Copy = 3,
        adopt = cm_Same,
        mcSame = cm_Same,
        st_Duplicate = cm_Copy,
        Duplicate = cm_Copy
    }

    public enum MbModelIdentifierMode
    {
        NONE = 0
    }

    /// <summary>Stand-in for the kernel's model import result codes.</summary>
    public enum Cst_SpaceTransaction
    {
        st_Success = 0,
        st_Error = 1
    }

    /// <summary>Stand-in for the collision detector's result codes.</summary>
    public enum CdmResult
    {
        CDM_NOT_FOUND = 0,
        CDM_FOUND = 1,
        tct_Intersects = CDM_FOUND,
        Penetration = 2
    }
}
