// Stand-in for the C3D geometry kernel's .NET wrapper (namespace Net): its geometric objects
// (items, solids, meshes, faces, curves, grids, polygons, models) and the kernel's function
// groups (*_c classes). They need the native kernel, which is not available here: creating an
// empty object works, every operation on kernel geometry throws NotSupportedException, the
// licence switch never enables the kernel, and a model import answers st_Error.
using System;

namespace Net
{
    public partial class MbSpaceItem : MbNativeObject
    {
        public void AddYourGabaritTo(MbCube cube) => throw KernelNotAvailable.Exception();
    }

    public partial class MbAttributeContainer : MbNativeObject
    {
        public uint GetColor() => throw KernelNotAvailable.Exception();
    }

    public partial class MbItem : MbNativeObject
    {
        public MbeSpaceType Type() => throw KernelNotAvailable.Exception();
        public MbSolid AsMbSolid() => throw KernelNotAvailable.Exception();
        public MbMesh AsMbMesh() => throw KernelNotAvailable.Exception();
        public MbSpaceItem GetMbSpaceItem() => throw KernelNotAvailable.Exception();
        public MbAttributeContainer GetMbAttributeContainer() => throw KernelNotAvailable.Exception();
        public MbItem Duplicate() => throw KernelNotAvailable.Exception();
    }

    public partial class MbSolid : MbItem
    {
        public ulong GetFacesCount() => throw KernelNotAvailable.Exception();
        public MbFace GetFace(ulong index) => throw KernelNotAvailable.Exception();
        public MbItem GetMbItem() => this;
        public void AddYourGabaritTo(MbCube cube) => throw KernelNotAvailable.Exception();
        public void CalculateMesh(MbStepData stepData, MbFormNote note, MbMesh mesh) => throw KernelNotAvailable.Exception();
        public void Move(MbVector3D to) => throw KernelNotAvailable.Exception();
        public void Transform(MbMatrix3D matrix) => throw KernelNotAvailable.Exception();
    }

    public partial class MbMesh : MbItem
    {
        /// <summary>
        /// The exact flag and creator are ignored here, so IsExact throws rather than reporting the
        /// flag as the kernel's mesh does.
        /// </summary>
        public MbMesh(bool exact, MbCreator creator) { }
        public bool IsExact() => throw KernelNotAvailable.Exception();
        public ulong GridsCount() => throw KernelNotAvailable.Exception();
        public MbGrid GetGrid(ulong index) => throw KernelNotAvailable.Exception();
        public ulong PolygonsCount() => throw KernelNotAvailable.Exception();
        public MbPolygon3D GetPolygon(ulong index) => throw KernelNotAvailable.Exception();
        public ulong ApexesCount() => throw KernelNotAvailable.Exception();
        public MbApex3D GetApex(ulong index) => throw KernelNotAvailable.Exception();
        public void AddGrid(MbGrid grid) => throw KernelNotAvailable.Exception();
        public MbItem GetMbItem() => this;
        public void Transform(MbMatrix3D matrix) => throw KernelNotAvailable.Exception();
    }

    public partial class MbFace : MbNativeObject
    {
        public ulong GetLoopsCount() => throw KernelNotAvailable.Exception();
        public MbLoop GetLoop(ulong index) => throw KernelNotAvailable.Exception();
        public MbAttributeContainer GetMbAttributeContainer() => throw KernelNotAvailable.Exception();
        public MbItem Duplicate() => throw KernelNotAvailable.Exception();
    }

    public partial class MbLoop : MbNativeObject
    {
        public ulong GetEdgesCount() => throw KernelNotAvailable.Exception();
        public MbOrientedEdge GetOrientedEdge(ulong index) => throw KernelNotAvailable.Exception();
    }

    public partial class MbOrientedEdge : MbNativeObject
    {
        public MbCurveEdge GetCurveEdge() => throw KernelNotAvailable.Exception();
    }

    public partial class MbCurveEdge : MbNativeObject
    {
        public MbEdge GetMbEdge() => throw KernelNotAvailable.Exception();
    }

    public partial class MbEdge : MbNativeObject
    {
        public MbCurve3D GetCurve() => throw KernelNotAvailable.Exception();
    }

    public partial class MbCurve3D : MbNativeObject
    {
        public void CalculatePolygon(MbStepData stepData, MbPolygon3D polygon) => throw KernelNotAvailable.Exception();
    }

    public partial class MbGrid : MbNativeObject
    {
        public ulong TrianglesCount() => throw KernelNotAvailable.Exception();
        public bool GetTriangleIndex(ulong index, ref uint i0, ref uint i1, ref uint i2) => throw KernelNotAvailable.Exception();
        public void AddTriangle(uint i0, uint i1, uint i2, bool orientation = true) => throw KernelNotAvailable.Exception();
    }

    public partial class MbExactGrid : MbNativeObject
    {
        public static MbExactGrid CreateByNative(IntPtr native, MbNativeObject owner, bool own) => throw KernelNotAvailable.Exception();
        public MbGrid GetMbGrid() => throw KernelNotAvailable.Exception();
        public ulong PointsCount() => throw KernelNotAvailable.Exception();
        public void GetPoint(ulong index, MbCartPoint3D point) => throw KernelNotAvailable.Exception();
        public void GetNormal(ulong index, MbVector3D normal) => throw KernelNotAvailable.Exception();
    }

    public partial class MbFloatGrid : MbNativeObject
    {
        public static MbFloatGrid CreateByNative(IntPtr native, MbNativeObject owner, bool own) => throw KernelNotAvailable.Exception();
        public MbGrid GetMbGrid() => throw KernelNotAvailable.Exception();
        public ulong PointsCount() => throw KernelNotAvailable.Exception();
        public void GetPoint(ulong index, MbFloatPoint3D point) => throw KernelNotAvailable.Exception();
        public void GetNormal(ulong index, MbFloatVector3D normal) => throw KernelNotAvailable.Exception();
        public void AddPoint(MbFloatPoint3D point) => throw KernelNotAvailable.Exception();
    }

    public partial class MbPolygon3D : MbNativeObject
    {
    }

    public partial class MbExactPolygon3D : MbNativeObject
    {
        public static MbExactPolygon3D CreateByNative(IntPtr native, MbNativeObject owner, bool own) => throw KernelNotAvailable.Exception();
        public MbPolygon3D GetMbPolygon3D() => throw KernelNotAvailable.Exception();
        public ulong Count() => throw KernelNotAvailable.Exception();
        public void GetPoint(ulong index, MbCartPoint3D point) => throw KernelNotAvailable.Exception();
    }

    public partial class MbFloatPolygon3D : MbNativeObject
    {
        public static MbFloatPolygon3D CreateByNative(IntPtr native, MbNativeObject owner, bool own) => throw KernelNotAvailable.Exception();
        public ulong Count() => throw KernelNotAvailable.Exception();
        public void GetPoint(ulong index, MbFloatPoint3D point) => throw KernelNotAvailable.Exception();
    }

    public partial class MbApex3D : MbNativeObject
    {
    }

    public partial class MbExactApex3D : MbNativeObject
    {
        public static MbExactApex3D CreateByNative(IntPtr native, MbNativeObject owner, bool own) => throw KernelNotAvailable.Exception();
    }

    public partial class MbFloatApex3D : MbNativeObject
    {
        public static MbFloatApex3D CreateByNative(IntPtr native, MbNativeObject owner, bool own) => throw KernelNotAvailable.Exception();
    }

    public partial class MbAssembly : MbNativeObject
    {
        public static MbAssembly CreateByNative(IntPtr native, MbNativeObject owner, bool own) => throw KernelNotAvailable.Exception();
        public ulong ItemsCount() => throw KernelNotAvailable.Exception();
        public MbItem GetItem(ulong index) => throw KernelNotAvailable.Exception();
    }

    public partial class MbInstance : MbNativeObject
    {
        public static MbInstance CreateByNative(IntPtr native, MbNativeObject owner, bool own) => throw KernelNotAvailable.Exception();
        public MbItem SetItem() => throw KernelNotAvailable.Exception();
        public MbPlacement3D GetPlacement() => throw KernelNotAvailable.Exception();
    }

    /// <summary>Stand-in for MbModel: a model holding no items (nothing can be imported here).</summary>
    public partial class MbModel : MbNativeObject
    {
        public MbModel(MbModelIdentifierMode mode) { }
        public ulong ItemsCount() => 0;
        public MbItem GetItem(ulong index) => throw new ArgumentOutOfRangeException(nameof(index));
    }

    public partial class MbShellsIntersectionData : MbNativeObject
    {
        public bool IsSolid() => throw KernelNotAvailable.Exception();
        public MbSolid SetSolid() => throw KernelNotAvailable.Exception();
    }

    /// <summary>Stand-in for the wrapper's RPArray of solids (a plain list, see Containers.cs).</summary>
    public class RparrayMbSolid : NativeArray<MbSolid>
    {
        public RparrayMbSolid(ulong count) : base(count) { }
        public RparrayMbSolid(ulong count, ushort delta) : base(count, delta) { }
    }

    /// <summary>Stand-in for the wrapper's RPArray of shell intersections (always empty here).</summary>
    public class RparrayMbShellsIntersectionData : MbNativeObject
    {
        public RparrayMbShellsIntersectionData(ulong count, ushort delta) { }
        public int Count => 0;
        public MbShellsIntersectionData this[int index] => throw new ArgumentOutOfRangeException(nameof(index));
    }

    /// <summary>Stand-in for the kernel's collision detector scene item.</summary>
    public class CdSceneItem : MbNativeObject
    {
    }

    /// <summary>Stand-in for the kernel's collision detector.</summary>
    public class CdCollisionDetection : MbNativeObject
    {
        public CdSceneItem AddInstance(MbCreator creator, MbItem item, MbPlacement3D placement, IntPtr setId) => throw KernelNotAvailable.Exception();
        public void SetToleranceDelta(CdSceneItem item, double delta) => throw KernelNotAvailable.Exception();
        public CdmResult CheckCollisions() => throw KernelNotAvailable.Exception();
        public CdmResult CheckCollisions(CdetFirstCollided query) => throw KernelNotAvailable.Exception();
        public void RemoveItem(CdSceneItem item) => throw KernelNotAvailable.Exception();
    }

    /// <summary>Stand-in for the kernel's licence switch: with no kernel here nothing is enabled.</summary>
    public static partial class tool_enabler_c
    {
        public static void EnableMathModules(string key, int keyLength, string signature, int signatureLength)
        {
        }

        public static bool IsMathModelerEnable() => false;
        public static bool IsMathSolverEnable() => false;
    }

    public static partial class tool_mutex_c
    {
        public static void EnterParallelRegion()
        {
        }
    }

    public static partial class Math
    {
        /// <summary>
        /// The mode is ignored here, unlike the kernel, which switches its multithreaded mode with
        /// this call.
        /// </summary>
        public static void SetMultithreadedMode(MbeMultithreadedMode mode)
        {
        }
    }

    public static partial class tri_face_c
    {
        public static void CalculateGrid(MbFace face, MbStepData stepData, MbGrid grid, bool dualSeams, bool quad, bool fair, bool mesh) => throw KernelNotAvailable.Exception();
    }

    public static partial class capi_converter_c
    {
        /// <summary>Model import: no converter is available here, so it answers st_Error.</summary>
        public static Cst_SpaceTransaction ImportFromFile(MbModel model, string path, object progress, object settings) => Cst_SpaceTransaction.st_Error;
    }

    public static partial class capi_serialize_c
    {
        public static byte[] Serialize(MbItem item, out int length, out ulong size) => throw KernelNotAvailable.Exception();
        public static MbItem Deserialize(byte[] data) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_general_c
    {
        public static bool IsSolidsIntersection(MbSolid first, MbMatrix3D firstMatrix, MbSolid second, MbMatrix3D secondMatrix,
            bool checkTangent, bool getIntersectionSolids, bool checkTouchPoints, RparrayMbShellsIntersectionData result) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_solid_c
    {
        public static MbResultType UnionSolid(RparrayMbSolid solids, MbeCopyMode copyMode, ref MbSolid result) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_mesh_c
    {
        public static MbCube CalculateBoundingBox(MbMesh mesh) => throw KernelNotAvailable.Exception();
    }

    public static partial class mip_solid_area_volume_c
    {
        public static double CalculateVolume(MbSolid solid, double relativeAccuracy) => throw KernelNotAvailable.Exception();
    }
}
