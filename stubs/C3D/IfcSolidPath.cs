// Stand-in for the C3D geometry kernel's .NET wrapper (namespace Net): the members 037's geometry
// creator, solid converter, openings' subtraction and B-rep converters call (Boolean operations and
// their flags, evolution/grid/stitch parameters, shell checks, surface and curve queries, the
// converter's import of a user object container, the collision query). Plain points, vectors,
// matrices, placements and boxes do their arithmetic; everything that needs kernel geometry throws
// NotSupportedException, as the rest of this stand-in does.
using System;

namespace Net
{
    public partial class MbCartPoint3D
    {
        public void Init(double x, double y, double z) { SetX(x); SetY(y); SetZ(z); }
        public void Move(double dx, double dy, double dz) { SetX(GetX() + dx); SetY(GetY() + dy); SetZ(GetZ() + dz); }
        public double DistanceToPoint(MbCartPoint3D other)
        {
            var dx = GetX() - other.GetX();
            var dy = GetY() - other.GetY();
            var dz = GetZ() - other.GetZ();
            return System.Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
        /// <summary>
        /// Throws NotSupportedException here, whereas the kernel turns the point about the given
        /// axis by the angle.
        /// </summary>
        public void Rotate(MbAxis3D axis, double angle) => throw KernelNotAvailable.Exception();
        public void Move(MbVector3D to) => Move(to.GetX(), to.GetY(), to.GetZ());
    }

    public partial class MbCartPoint
    {
        public double DistanceToPoint2(MbCartPoint ver)
        {
            var dx = GetX() - ver.GetX();
            var dy = GetY() - ver.GetY();
            return dx * dx + dy * dy;
        }
    }

    public partial class MbVector3D
    {
        public MbVector3D(MbCartPoint3D point) : this(point.GetX(), point.GetY(), point.GetZ()) { }
        public MbVector3D(MbCartPoint3D from, MbCartPoint3D to) : this(to.GetX() - from.GetX(), to.GetY() - from.GetY(), to.GetZ() - from.GetZ()) { }
        public double Length2() => GetX() * GetX() + GetY() * GetY() + GetZ() * GetZ();
        public void Invert() { SetX(-GetX()); SetY(-GetY()); SetZ(-GetZ()); }
        public bool Colinear(MbVector3D other, double eps)
        {
            var cx = GetY() * other.GetZ() - GetZ() * other.GetY();
            var cy = GetZ() * other.GetX() - GetX() * other.GetZ();
            var cz = GetX() * other.GetY() - GetY() * other.GetX();
            var l1 = System.Math.Sqrt(Length2());
            var l2 = System.Math.Sqrt(other.Length2());
            if (l1 < eps || l2 < eps)
                return true;
            return System.Math.Sqrt(cx * cx + cy * cy + cz * cz) / (l1 * l2) < eps;
        }
    }

    public partial class MbVector
    {
        public double Length2() => GetX() * GetX() + GetY() * GetY();
        public bool IsDegenerate(double eps) => System.Math.Sqrt(Length2()) < eps;
    }

    public partial class MbMatrix3D
    {
        public void Init()
        {
            for (uint i = 0; i < 4; i++)
                for (uint j = 0; j < 4; j++)
                    El(i, j, i == j ? 1.0 : 0.0);
        }
        public MbMatrix3D Move(MbVector3D to)
        {
            El(3, 0, El(3, 0) + to.GetX());
            El(3, 1, El(3, 1) + to.GetY());
            El(3, 2, El(3, 2) + to.GetZ());
            return this;
        }
        public MbVector3D GetAxisX() => new MbVector3D(El(0, 0), El(0, 1), El(0, 2));
        public MbVector3D GetAxisY() => new MbVector3D(El(1, 0), El(1, 1), El(1, 2));
        public MbVector3D GetAxisZ() => new MbVector3D(El(2, 0), El(2, 1), El(2, 2));
        public bool IsSingleEps(double eps)
        {
            for (uint i = 0; i < 4; i++)
                for (uint j = 0; j < 4; j++)
                    if (System.Math.Abs(El(i, j) - (i == j ? 1.0 : 0.0)) > eps)
                        return false;
            return true;
        }
    }

    public partial class MbPlacement3D
    {
        public MbPlacement3D(MbPlacement3D other) { other.GetMatrixFrom(_matrix); }
        public MbPlacement3D(MbVector3D axisZ, MbVector3D axisX, MbCartPoint3D origin) : this(origin, axisZ, axisX) { }
        /// <summary>
        /// Throws here; in the kernel this builds the placement from the origin and the X and Z
        /// directions.
        /// </summary>
        public void Init(MbCartPoint3D origin, MbVector3D axisX, MbVector3D axisZ, bool left) => throw KernelNotAvailable.Exception();
        /// <summary>Makes this the global system.</summary>
        public void Init() => _matrix.Init();
        public void SetOrigin(MbCartPoint3D origin) => SetRow(3, origin.GetX(), origin.GetY(), origin.GetZ());
        public void Transform(MbMatrix3D matrix) => _matrix.Multiply(matrix);
        public void Rotate(MbAxis3D axis, double angle) => throw KernelNotAvailable.Exception();
        /// <summary>Turns a vector given in this system into the global one.</summary>
        public void GetVectorFrom(MbVector3D vector)
        {
            double x = vector.GetX(), y = vector.GetY(), z = vector.GetZ();
            vector.SetX(x * _matrix.El(0, 0) + y * _matrix.El(1, 0) + z * _matrix.El(2, 0));
            vector.SetY(x * _matrix.El(0, 1) + y * _matrix.El(1, 1) + z * _matrix.El(2, 1));
            vector.SetZ(x * _matrix.El(0, 2) + y * _matrix.El(1, 2) + z * _matrix.El(2, 2));
        }
        public MbMatrix3D GetMatrixFrom()
        {
            var matrix = new MbMatrix3D();
            GetMatrixFrom(matrix);
            return matrix;
        }
    }

    public partial class MbAxis3D
    {
        public void SetAxisZ(MbVector3D axisZ) => throw KernelNotAvailable.Exception();
    }

    public partial class MbCube
    {
        public void GetCenter(MbCartPoint3D center)
        {
            var c = Centre();
            center.Init(c.GetX(), c.GetY(), c.GetZ());
        }

        /// <summary>A box is empty while its minimum lies beyond its maximum on some axis (a new box).</summary>
        public bool IsEmpty() => GetXMin() > GetXMax() || GetYMin() > GetYMax() || GetZMin() > GetZMax();

        /// <summary>The distance from the point to the box, 0 inside it.</summary>
        public double DistanceToPoint(MbCartPoint3D point)
        {
            var dx = System.Math.Max(0, System.Math.Max(GetXMin() - point.GetX(), point.GetX() - GetXMax()));
            var dy = System.Math.Max(0, System.Math.Max(GetYMin() - point.GetY(), point.GetY() - GetYMax()));
            var dz = System.Math.Max(0, System.Math.Max(GetZMin() - point.GetZ(), point.GetZ() - GetZMax()));
            return System.Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }

    public partial class MbSolid
    {
        /// <summary>
        /// Every solid query and edit in this class throws NotSupportedException, while the kernel
        /// computes them from the solid's geometry, so no closure test, bounding box, copy or
        /// transform is available through these members.
        /// </summary>
        public bool IsClosed() => throw KernelNotAvailable.Exception();
        public MbFaceShell GetShell() => throw KernelNotAvailable.Exception();
        public void SetShell(MbFaceShell shell) => throw KernelNotAvailable.Exception();
        public MbCube GetCube() => throw KernelNotAvailable.Exception();
        public void CalculateGabarit(MbCube cube) => throw KernelNotAvailable.Exception();
        public MbItem Duplicate(object registrator) => throw KernelNotAvailable.Exception();
        public void Transform(MbMatrix3D matrix, object registrator) => throw KernelNotAvailable.Exception();
    }

    public partial class MbFaceShell
    {
        public void SetClosed(bool closed) => throw KernelNotAvailable.Exception();
        public MbFaceShell Duplicate() => throw KernelNotAvailable.Exception();
        public void Reverse() => throw KernelNotAvailable.Exception();
        public MbVertex GetVertex(ulong index) => throw KernelNotAvailable.Exception();
        public ulong GetFacesCount() => throw KernelNotAvailable.Exception();
        public MbFace GetFace(ulong index) => throw KernelNotAvailable.Exception();
    }

    public partial class MbFace
    {
        public MbCube GetCube() => throw KernelNotAvailable.Exception();
    }

    public partial class MbLoop
    {
        public void PartialReverse() => throw KernelNotAvailable.Exception();
        public void AddEdgeAfter(MbOrientedEdge edge, ulong index) => throw KernelNotAvailable.Exception();
    }

    public partial class MbOrientedEdge
    {
        public bool GetOrientation() => throw KernelNotAvailable.Exception();
        public MbVertex GetBegVertex() => throw KernelNotAvailable.Exception();
        public MbVertex GetEndVertex() => throw KernelNotAvailable.Exception();
    }

    public partial class MbCurveEdge
    {
        public MbSurfaceIntersectionCurve SetIntersectionCurve() => throw KernelNotAvailable.Exception();
    }

    public partial class MbEdge
    {
        public bool IsSameSense() => throw KernelNotAvailable.Exception();
    }

    public partial class MbVertex
    {
        public double GetTolerance() => throw KernelNotAvailable.Exception();
        public void GetCartPoint(MbCartPoint3D point) => throw KernelNotAvailable.Exception();
    }

    public partial class MbSpaceItem
    {
        public void Transform(MbMatrix3D matrix) => throw KernelNotAvailable.Exception();
    }

    public partial class MbPlaneItem
    {
        public void Move(MbVector to, object transaction = null, object version = null) => throw KernelNotAvailable.Exception();
    }

    public partial class MbCurve
    {
        public static MbCurve CreateByNative(IntPtr native, MbNativeObject owner, bool addRef) => throw KernelNotAvailable.Exception();
        public MbCartPoint GetLimitPoint(long linktype) => throw KernelNotAvailable.Exception();
        public void GetLimitPoint(long linktype, MbCartPoint point) => throw KernelNotAvailable.Exception();
        public double CalculateMetricLength() => throw KernelNotAvailable.Exception();
        public void PointOn(ref double t, MbCartPoint point) => throw KernelNotAvailable.Exception();
        public double GetLengthEvaluation() => throw KernelNotAvailable.Exception();
        public void CalculatePolygon(double sag, MbPolygon polygon) => throw KernelNotAvailable.Exception();
        public void Inverse() => throw KernelNotAvailable.Exception();
    }

    public partial class MbContour
    {
        public double CalculateArea(double sag) => throw KernelNotAvailable.Exception();
        public void SegmentsInsert(ulong index, MbCurve segment) => throw KernelNotAvailable.Exception();
        public bool IsClosedContinuousC0(double eps) => throw KernelNotAvailable.Exception();
    }

    public partial class MbCurve3D
    {
        public void AddYourGabaritTo(MbCube cube) => throw KernelNotAvailable.Exception();
        public void Tangent(ref double t, MbVector3D tangent) => throw KernelNotAvailable.Exception();
        public void Normal(ref double t, MbVector3D normal) => throw KernelNotAvailable.Exception();
        public void BNormal(ref double t, MbVector3D binormal) => throw KernelNotAvailable.Exception();
        public double CalculateMetricLength() => throw KernelNotAvailable.Exception();
        public MbCurve GetProjection(MbPlacement3D placement, int version) => throw KernelNotAvailable.Exception();
        public void PointOn(ref double t, MbCartPoint3D point) => throw KernelNotAvailable.Exception();
        public double GetLengthEvaluation() => throw KernelNotAvailable.Exception();
        public MbSurfaceIntersectionCurve AsMbSurfaceIntersectionCurve() => throw KernelNotAvailable.Exception();
        public bool NearPointProjection(MbCartPoint3D point, ref double t, bool ext, object range) => throw KernelNotAvailable.Exception();
        public bool IsSpaceNear(MbCurve3D other, double eps, bool ext, double devSag) => throw KernelNotAvailable.Exception();
        public double GetTMid() => throw KernelNotAvailable.Exception();
        public bool DistanceAlong(ref double t, double len, int curveDir, double eps, object version) => throw KernelNotAvailable.Exception();
    }

    public partial class MbContour3D
    {
        public bool CheckConnection(double eps) => throw KernelNotAvailable.Exception();
        public bool CheckClosed(double eps) => throw KernelNotAvailable.Exception();
        public MbeSpaceType IsA() => throw KernelNotAvailable.Exception();
    }

    public partial class MbSurfaceCurve
    {
        public void SurfaceNormal(ref double t, MbVector3D normal) => throw KernelNotAvailable.Exception();
        public MbCurve SetCurve() => throw KernelNotAvailable.Exception();
    }

    public partial class MbSurfaceIntersectionCurve
    {
        public MbCurve SetCurveOneCurve() => throw KernelNotAvailable.Exception();
        public MbCurve SetCurveTwoCurve() => throw KernelNotAvailable.Exception();
        public double GetTolerance() => throw KernelNotAvailable.Exception();
    }

    public partial class MbSurface
    {
        public double GetUMid() => throw KernelNotAvailable.Exception();
        public double GetVMid() => throw KernelNotAvailable.Exception();
        public double GetUMin() => throw KernelNotAvailable.Exception();
        public double GetVMin() => throw KernelNotAvailable.Exception();
        public double GetUMax() => throw KernelNotAvailable.Exception();
        public double GetVMax() => throw KernelNotAvailable.Exception();
        public bool NearPointProjection(MbCartPoint3D point, ref double u, ref double v, bool ext, object uvRange = null) => throw KernelNotAvailable.Exception();
        public void _PointOn(MbCartPoint uv, MbCartPoint3D point) => throw KernelNotAvailable.Exception();
        public void Normal(MbCartPoint uv, MbVector3D normal) => throw KernelNotAvailable.Exception();
        public ulong Periodicity() => throw KernelNotAvailable.Exception();
        public bool IsPole(MbCartPoint uv) => throw KernelNotAvailable.Exception();
        public MbCube GetGabarit() => throw KernelNotAvailable.Exception();
        public void AddYourGabaritTo(MbCube cube) => throw KernelNotAvailable.Exception();
        public MbeSpaceType Type() => throw KernelNotAvailable.Exception();
    }

    public partial class MbPlane
    {
        public static MbPlane CreateByNative(IntPtr native, MbNativeObject owner, bool addRef) => throw KernelNotAvailable.Exception();
    }

    public partial class MbSweptData
    {
        public ulong CurvesCount() => throw KernelNotAvailable.Exception();
    }

    public partial class MbPolygon
    {
        public void AddPolygon(MbPolygon other) => throw KernelNotAvailable.Exception();
        public ulong Count() => throw KernelNotAvailable.Exception();
        public void GetPoint(ulong index, MbCartPoint point) => throw KernelNotAvailable.Exception();
        public void RemovePoint(ulong index) => throw KernelNotAvailable.Exception();
        public double Area() => throw KernelNotAvailable.Exception();
        public void Inverse() => throw KernelNotAvailable.Exception();
    }

    /// <summary>Stand-in for the kernel's surface bounded by curves on it.</summary>
    public partial class MbCurveBoundedSurface : MbSurface
    {
        public MbCurveBoundedSurface(MbSurface surface) => throw KernelNotAvailable.Exception();
        public MbCurveBoundedSurface(MbSurface surface, RparrayMbContour contours, bool same) => throw KernelNotAvailable.Exception();
        public MbSurface GetMbSurface() => this;
    }

    /// <summary>Stand-in for the Boolean operation's flags (holds what is set).</summary>
    public partial class MbBooleanFlags : MbNativeObject
    {
        public bool Closed { get; private set; }
        public bool AllowNonIntersecting { get; private set; }
        public bool EnclosureCheck { get; private set; }
        public bool MergingFaces { get; private set; }
        public bool MergingEdges { get; private set; }

        public void InitBoolean(bool closed, bool allowNonIntersecting = true) { Closed = closed; AllowNonIntersecting = allowNonIntersecting; }
        public void SetEnclosureCheck(bool value = true) => EnclosureCheck = value;
        public void SetMergingFaces(bool value = true) => MergingFaces = value;
        public void SetMergingEdges(bool value = true) => MergingEdges = value;
    }

    /// <summary>Stand-in for the Boolean operation's parameters (holds what is set).</summary>
    public partial class MbBooleanOperationParams : MbNativeObject
    {
        /// <summary>
        /// The name maker and version are dropped and only the operation and flags are kept,
        /// whereas the kernel's parameters also carry the name maker used to name the result's
        /// faces and edges.
        /// </summary>
        public MbBooleanOperationParams(OperationType operation, MbBooleanFlags flags, MbSnameMaker names, object version = null)
        {
            Operation = operation;
            Flags = flags;
        }
        public OperationType Operation { get; }
        public MbBooleanFlags Flags { get; }
    }

    /// <summary>Stand-in for the parameters of a solid swept along a curve.</summary>
    public partial class MbEvolutionShellParams : MbNativeObject
    {
        /// <summary>
        /// The body is empty, so every argument is dropped, whereas the kernel's parameters keep
        /// the swept data, the spine, the sweep values and the name makers.
        /// </summary>
        public MbEvolutionShellParams(MbSweptData sweptData, MbCurve3D spine, EvolutionValues values, MbSnameMaker bottom, RparrayMbSnameMaker names, MbSnameMaker top) { }
    }

    /// <summary>Stand-in for the parameters of a solid made from a grid.</summary>
    public partial class MbGridShellParams : MbNativeObject
    {
        /// <summary>
        /// The body is empty, so none of the grid options or names are kept, unlike the kernel,
        /// which holds them for the grid operation.
        /// </summary>
        public MbGridShellParams(bool useGridSurface, bool mergeFaces, bool checkClosed, bool bodyHasHoles, MbSnameMaker names) { }
    }

    /// <summary>Stand-in for the parameters of stitching shells.</summary>
    public partial class MbShellStitchParams : MbNativeObject
    {
        /// <summary>
        /// The body is empty, so the names, the solid-forming flag, the precision and the
        /// edge-merging flag are all dropped, unlike the kernel, which keeps them for stitching.
        /// </summary>
        public MbShellStitchParams(MbSnameMaker names, bool formSolid, double precision, bool mergeEdges) { }
    }

    /// <summary>Stand-in for the parameters of a surfaces' intersection curve.</summary>
    public partial class MbIntCurveParams : MbNativeObject
    {
        /// <summary>
        /// The constructor throws here, so no intersection-curve parameters can be made at all,
        /// while the kernel stores the start and end points, locks, guide and options.
        /// </summary>
        public MbIntCurveParams(MbCartPoint leftStart, MbCartPoint leftEnd, bool leftLock, MbCartPoint rightStart, MbCartPoint rightEnd, bool rightLock,
            MbCurve3D guide, bool useRedetermination, bool checkPoles, MbSnameMaker names) => throw KernelNotAvailable.Exception();
    }

    /// <summary>Stand-in for the results of a surfaces' intersection curve.</summary>
    public partial class MbIntCurveResults : MbNativeObject
    {
        public SptrMbCurve GetCurve1() => throw KernelNotAvailable.Exception();
        public SptrMbCurve GetCurve2() => throw KernelNotAvailable.Exception();
    }

    /// <summary>Stand-in for the converter's 3D import properties.</summary>
    public partial class ConvConvertorProperty3D : MbNativeObject
    {
        public bool JoinSimilarFaces { get; private set; } = true;
        public void SetJoinsimilarfaces(bool value) => JoinSimilarFaces = value;
        public ConvConvertorProperty3D GetIconvertorProperty3D() => this;
    }

    /// <summary>Stand-in for the converter's settings (the precisions it compares parameters with).</summary>
    public static class ConvertorsSettings
    {
        public const double PrecisionParameterValueDefault10em6 = 1e-6;
    }

    /// <summary>Stand-in for the converter's result codes.</summary>
    public enum MbeConvResType
    {
        ok = 0,
        error = 1
    }

    /// <summary>Stand-in for the collision detector's query of the first collided pair.</summary>
    public class CdetFirstCollided : MbNativeObject
    {
        public CdetFirstCollided GetCdetQuery() => this;
    }

    /// <summary>Stand-in for the converter's import of a user object container into a solid.</summary>
    public static partial class conv_ob_container_ext_c
    {
        /// <summary>
        /// Always throws, so no solid is imported; the kernel fills the solid from the container
        /// using the given properties and reports the outcome as a result code.
        /// </summary>
        public static MbeConvResType ImportSolid(SptrMbSolid solid, StdSharedPtrC3DConvUserObContainer container, ConvConvertorProperty3D property, object progress) =>
            throw KernelNotAvailable.Exception();
    }

    /// <summary>Stand-in for the kernel's shell checks.</summary>
    public static partial class check_geometry_c
    {
        /// <summary>
        /// Each shell check in this class throws NotSupportedException, whereas the kernel inspects
        /// the shell, face or loops and returns its verdict.
        /// </summary>
        public static void ResetSurfacesBoundingBoxes(MbFaceShell shell, bool recursive) => throw KernelNotAvailable.Exception();
        public static bool CheckSolidClosure(MbSolid solid) => throw KernelNotAvailable.Exception();
        public static bool CheckLoopConnection(MbFace face, MbLoop loop, ref double distance, ref double gap) => throw KernelNotAvailable.Exception();
        public static bool CheckLoopsInterposition(MbFace face) => throw KernelNotAvailable.Exception();
        public static ThreeStates IsOrientedOutward(MbFaceShell shell) => throw KernelNotAvailable.Exception();
        public static bool CheckFacesConnection(RparrayMbFace faces) => throw KernelNotAvailable.Exception();
    }

    /// <summary>Stand-in for the kernel's shell operations.</summary>
    public static partial class action_shell_c
    {
        /// <summary>
        /// Throws here, so no stitched solid is written to the result, while the kernel joins the
        /// shells and returns a stitch result code.
        /// </summary>
        public static MbeStitchResType StitchShells(StdVectorSptrMbSolid solids, MbShellStitchParams parameters, SptrMbSolid result) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_solid_c
    {
        /// <summary>
        /// Throws here, so no Boolean result is produced; the kernel combines the two solids as the
        /// parameters say, writes the solid into the last argument and returns a result code, as it
        /// also does for the sweep, loft, revolution and grid operations below.
        /// </summary>
        public static MbResultType BooleanResult(SptrMbSolid solid1, MbeCopyMode copy1, SptrMbSolid solid2, MbeCopyMode copy2, MbBooleanOperationParams parameters, SptrMbSolid result) =>
            throw KernelNotAvailable.Exception();
        public static MbResultType EvolutionShell(MbEvolutionShellParams parameters, SptrMbSolid result) => throw KernelNotAvailable.Exception();
        public static MbResultType LoftedSolid(MbLoftedSolidParams parameters, SptrMbSolid result) => throw KernelNotAvailable.Exception();
        public static MbResultType RevolutionSolid(MbSweptData sweptData, MbAxis3D axis, RevolutionValues parameters, MbSnameMaker operNames, RparrayMbSnameMaker contoursNames, out MbSolid result) =>
            throw KernelNotAvailable.Exception();
        public static MbResultType GridSolid(MbGrid grid, MbGridShellParams parameters, SptrMbSolid result) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_general_c
    {
        public static bool UnifyOwnComplanarFaces(MbFaceShell shell, MbSnameMaker names, bool considerLoopRegions) => throw KernelNotAvailable.Exception();
        public static bool SurfaceFace(MbSurface surface, SptrMbFace result) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_surface_c
    {
        public static MbResultType BoundedSurface(MbSurface surface, RparrayMbCurve curves, ref MbSurface result) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_surface_curve_c
    {
        /// <summary>
        /// Throws here, so no projected curves are added to the result vector, unlike the kernel,
        /// which projects the curve onto the surface.
        /// </summary>
        public static MbResultType CurveProjection(MbSurface surface, MbCurve3D curve, object direction, bool createExact, bool truncate, StdVectorSptrMbCurve3D result, object version) =>
            throw KernelNotAvailable.Exception();
        public static MbResultType IntersectionCurve(MbSurface surface1, MbSurface surface2, MbIntCurveParams parameters, MbIntCurveResults results) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_curve3d_c
    {
        /// <summary>
        /// Throws here, while the kernel returns a copy of the curve.
        /// </summary>
        public static MbCurve3D DuplicateCurve(MbCurve3D curve) => throw KernelNotAvailable.Exception();
        public static MbResultType Arc(MbCartPoint3D centre, SarrayMbCartPoint3D points, bool curveClosed, double angle, out double a, out double b, out MbCurve3D result) =>
            throw KernelNotAvailable.Exception();
        public static MbResultType CurveOnSurface(MbCurve3D curve, MbSurface surface, bool sameSurface, bool extSurface, ref MbCurve3D result) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_curve_c
    {
        public static MbCurve DuplicateCurve(MbCurve curve) => throw KernelNotAvailable.Exception();
    }
}
