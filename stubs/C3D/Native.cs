// Stand-in for the C3D geometry kernel's .NET wrapper (namespace Net): the base of the wrapper's
// objects. The native kernel is not available here: every object that would hold a kernel
// object holds none (IsNullNative), and kernel operations throw KernelNotAvailable.Exception().
using System;

namespace Net
{
    internal static class KernelNotAvailable
    {
        public static NotSupportedException Exception() =>
            new NotSupportedException("The C3D geometry kernel is not available here.");
    }

    /// <summary>Stand-in for the wrapper's base of native kernel objects.</summary>
    public class MbNativeObject : IDisposable
    {
        public bool IsNullNative => true;

        public IntPtr Downcast(CstTypes type) => throw KernelNotAvailable.Exception();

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
        instance_type
    }

    /// <summary>Stand-in for the kernel's operation result codes.</summary>
    public enum MbResultType
    {
        rt_Ok = 0,
        rt_Success = rt_Ok,
        rt_Error,
        rt_NonIntersected,
        rt_InternalWarning,
        rt_InconsistentInput
    }

    /// <summary>Stand-in for the kernel's geometric object types (the values the callers name).</summary>
    public enum MbeSpaceType
    {
        st_Undefined = 0,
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
        cm_Copy = 3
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
        tct_Intersects = CDM_FOUND
    }
}
