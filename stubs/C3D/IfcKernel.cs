// Stand-in for the C3D geometry kernel's .NET wrapper (namespace Net): the 2D points and vectors,
// curves, surfaces, contours, sweep parameters, name makers and the neutral object container that
// the IFC parser (037) uses. Points and vectors hold values and do their arithmetic; parameter
// objects hold the values set on them; every operation that needs kernel geometry throws
// NotSupportedException (the native kernel is not available here).
using System;

namespace Net
{
    /// <summary>Stand-in for MbCartPoint, a point in the plane.</summary>
    public partial class MbCartPoint : MbNativeObject
    {
        private double _x, _y;
        public MbCartPoint() { }
        public MbCartPoint(double x, double y) { _x = x; _y = y; }
        public double GetX() => _x;
        public double GetY() => _y;
        public void SetX(double value) { _x = value; }
        public void SetY(double value) { _y = value; }
    }

    /// <summary>Stand-in for MbVector, a vector in the plane.</summary>
    public partial class MbVector : MbNativeObject
    {
        private double _x, _y;
        public MbVector() { }
        public MbVector(double x, double y) { _x = x; _y = y; }
        public double GetX() => _x;
        public double GetY() => _y;
        public void SetX(double value) { _x = value; }
        public void SetY(double value) { _y = value; }
    }

    /// <summary>Stand-in for the kernel's name maker (names the faces and edges an operation makes).</summary>
    public partial class MbSnameMaker : MbNativeObject
    {
    }

    /// <summary>Stand-in for NameMakerFactory: a fresh name maker.</summary>
    public static class NameMakerFactory
    {
        public static MbSnameMaker Create() => new MbSnameMaker();
    }

    public enum MbeItemLocation
    {
        iloc_Undefined = -2,
        iloc_OutOfItem = -1,
        iloc_OnItem = 0,
        iloc_InItem = 1,
        MbcNotFound = iloc_Undefined,
        iLocOnObject = iloc_OnItem
    }

    public partial class MbPlaneItem : MbNativeObject
    {
    }

    public partial class MbCurve : MbNativeObject
    {
        public MbPlaneItem GetMbPlaneItem() => throw KernelNotAvailable.Exception();
    }

    public partial class MbContour : MbCurve
    {
    }

    public partial class MbRegion : MbNativeObject
    {
        public ulong GetContoursCount() => throw KernelNotAvailable.Exception();
        public MbContour GetContour(ulong index) => throw KernelNotAvailable.Exception();
    }

    public partial class MbSurface : MbNativeObject
    {
        public MbSpaceItem GetMbSpaceItem() => throw KernelNotAvailable.Exception();
        public bool GetPoleUMax() => throw KernelNotAvailable.Exception();
        public bool GetPoleUMin() => throw KernelNotAvailable.Exception();
        public bool GetPoleVMax() => throw KernelNotAvailable.Exception();
        public bool GetPoleVMin() => throw KernelNotAvailable.Exception();
        public MbeItemLocation PointRelative(MbCartPoint3D point, double eps) => throw KernelNotAvailable.Exception();
        public static MbSurface CreateByNative(IntPtr native, MbNativeObject owner, bool addRef) => throw KernelNotAvailable.Exception();
    }

    public partial class MbPlane : MbSurface
    {
        public MbPlane(MbPlacement3D placement) => throw KernelNotAvailable.Exception();
    }

    public partial class MbCrossPoint : MbNativeObject
    {
    }

    /// <summary>Stand-in for MbSweptSide: the rake and distance of one side of a sweep.</summary>
    public partial class MbSweptSide : MbNativeObject
    {
        private double _rake, _scalarValue;
        public MbSweptSide() { }
        public MbSweptSide(double scalarValue) { _scalarValue = scalarValue; }
        public void SetRake(double value) { _rake = value; }
        public void SetScalarvalue(double value) { _scalarValue = value; }
        public double GetRake() => _rake;
        public double GetScalarvalue() => _scalarValue;
    }

    /// <summary>Stand-in for MbSweptData's values: thicknesses and flags of a swept shell.</summary>
    public class SweptValues : MbNativeObject
    {
        private bool _shellClosed = true, _checkSelfInt;
        private double _thickness1, _thickness2;
        public void SetShellClosed(bool value) { _shellClosed = value; }
        public void SetShellclosed(bool value) { _shellClosed = value; }
        public void SetThickness1(double value) { _thickness1 = value; }
        public void SetThickness2(double value) { _thickness2 = value; }
        public void SetCheckSelfInt(bool value) { _checkSelfInt = value; }
        public bool GetShellClosed() => _shellClosed;
        public double GetThickness1() => _thickness1;
        public double GetThickness2() => _thickness2;
    }

    /// <summary>The two sides of a sweep.</summary>
    public class SweptValuesAndSides : MbNativeObject
    {
        private readonly SweptValues _values;
        public SweptValuesAndSides(SweptValues values) { _values = values; }
        public SweptValues GetSweptValues() => _values;
        private MbSweptSide _side1 = new MbSweptSide(), _side2 = new MbSweptSide();
        public void SetSide1(MbSweptSide side) { _side1 = side; }
        public void SetSide2(MbSweptSide side) { _side2 = side; }
        public MbSweptSide GetSide1() => _side1;
        public MbSweptSide GetSide2() => _side2;
    }

    /// <summary>Stand-in for the kernel's sweep parameter sets (ExtrusionValues and its kin).</summary>
    public class SweptParameters : MbNativeObject
    {
        private readonly SweptValues _values = new SweptValues();
        private readonly SweptValuesAndSides _sides;
        public SweptParameters() { _sides = new SweptValuesAndSides(_values); }
        public SweptValues GetSweptValues() => _values;
        public SweptValuesAndSides GetSweptValuesAndSides() => _sides;
    }

    public class ExtrusionValues : SweptParameters
    {
        public ExtrusionValues() { }
        public ExtrusionValues(double scalarValue1, double scalarValue2)
        {
            GetSweptValuesAndSides().SetSide1(new MbSweptSide(scalarValue1));
            GetSweptValuesAndSides().SetSide2(new MbSweptSide(scalarValue2));
        }
    }

    public class RevolutionValues : SweptParameters
    {
        public RevolutionValues() { }
        public RevolutionValues(double angle)
        {
            GetSweptValuesAndSides().SetSide1(new MbSweptSide(angle));
        }
    }

    public class EvolutionValues : SweptParameters
    {
        private bool _keepingAngle, _orthogonal;
        public void SetKeepingAngle() { _keepingAngle = true; }
        public void SetOrthogonal() { _orthogonal = true; }
    }

    public class LoftedValues : SweptParameters
    {
        private bool _closed;
        public void SetClosed(bool value) { _closed = value; }
    }

    public partial class MbLoftedSolidParams : MbNativeObject
    {
        public MbLoftedSolidParams(StdVectorMbPlacement3D placements, StdVectorSptrMbContour contours, SptrConstMbCurve3D spine, LoftedValues values,
            StdVectorSptrMbCurve3D thicknessCurves, StdVectorMbCartPoint3D guidePoints, MbSnameMaker nameMaker, StdVectorSptrMbSnameMaker contourNames) { }
    }

    public partial class MbMergingFlags : MbNativeObject
    {
        public MbMergingFlags() { }
        public MbMergingFlags(bool mergeFaces, bool mergeEdges) { }
    }

    public partial class MbShellCuttingParams : MbNativeObject
    {
        public MbShellCuttingParams(MbSurface surface, bool swap, int part, MbMergingFlags flags, bool cutAsClosed, MbSnameMaker nameMaker, object retainedPart) { }
    }

    public partial class MbVertex : MbNativeObject
    {
        public MbCartPoint3D GetCartPoint() => throw KernelNotAvailable.Exception();
    }

    public partial class MbFaceShell : MbNativeObject
    {
        public MbFaceShell() { }
    }

    public static partial class action_curve3d_c
    {
        public static MbResultType NurbsCopy(MbCurve3D curve, ref MbCurve3D result) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_surface_c
    {
        public static MbResultType OffsetSurface(MbSurface surface, double distance, ref MbSurface result) => throw KernelNotAvailable.Exception();
    }
}

namespace Net
{
    /// <summary>Stand-in for MbDirection, a unit direction in the plane.</summary>
    public class MbDirection : MbNativeObject
    {
        private readonly double _ax, _ay;

        public MbDirection(double x, double y)
        {
            var length = System.Math.Sqrt(x * x + y * y);
            if (length > 0) { x /= length; y /= length; }
            _ax = x; _ay = y;
        }

        public double GetAx() => _ax;
        public double GetAy() => _ay;
    }

    /// <summary>Stand-in for MbPlacement, a local system in the plane (origin and X axis; Y is X turned by 90°).</summary>
    public class MbPlacement : MbNativeObject
    {
        private readonly MbCartPoint _origin;
        private readonly MbDirection _axisX;

        public MbPlacement() : this(new MbCartPoint(0, 0), new MbDirection(1, 0)) { }

        public MbPlacement(MbCartPoint origin, MbDirection axisX)
        {
            _origin = new MbCartPoint(origin.GetX(), origin.GetY());
            _axisX = axisX;
        }

        public MbCartPoint GetOrigin() => _origin;
        public MbDirection GetAxisX() => _axisX;
        public MbDirection GetAxisY() => new MbDirection(-_axisX.GetAy(), _axisX.GetAx());

        /// <summary>Writes the matrix from this system to the global one: rows X axis, Y axis, origin.</summary>
        public void GetMatrixFrom(MbMatrix matrix)
        {
            var axisY = GetAxisY();
            matrix.SetRow(0, new MbVector(_axisX.GetAx(), _axisX.GetAy()));
            matrix.SetRow(1, new MbVector(axisY.GetAx(), axisY.GetAy()));
            matrix.SetOrigin(_origin);
        }

        /// <summary>Moves a point given in this system to the global one (in place).</summary>
        public void TransformFrom(MbCartPoint point)
        {
            var axisY = GetAxisY();
            var x = point.GetX();
            var y = point.GetY();
            point.SetX(_origin.GetX() + x * _axisX.GetAx() + y * axisY.GetAx());
            point.SetY(_origin.GetY() + x * _axisX.GetAy() + y * axisY.GetAy());
        }
    }

    /// <summary>
    /// Stand-in for MbMatrix, a 3x3 transformation of the plane with the translation in row 2 (points
    /// are row vectors, as in MbMatrix3D). New matrices are the identity.
    /// </summary>
    public class MbMatrix : MbNativeObject
    {
        private readonly double[,] _el = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };

        public double El(uint row, uint column) => _el[row, column];

        public void SetRow(uint row, MbVector vector)
        {
            _el[row, 0] = vector.GetX();
            _el[row, 1] = vector.GetY();
        }

        public void SetOrigin(MbCartPoint origin)
        {
            _el[2, 0] = origin.GetX();
            _el[2, 1] = origin.GetY();
        }

        public void ScaleX(double scale) { _el[0, 0] *= scale; _el[0, 1] *= scale; }
        public void ScaleY(double scale) { _el[1, 0] *= scale; _el[1, 1] *= scale; }
        public void Scale(double scale) { ScaleX(scale); ScaleY(scale); }
    }

    public partial class MbVector
    {
        /// <summary>Scales the vector to unit length; false (and unchanged) for a zero vector.</summary>
        public bool Normalize()
        {
            var length = System.Math.Sqrt(_x * _x + _y * _y);
            if (length < 1e-16)
                return false;
            _x /= length; _y /= length;
            return true;
        }
    }
}

namespace Net
{
    public partial class MbCartPoint
    {
        public MbCartPoint(MbCartPoint other) { _x = other._x; _y = other._y; }

        public void Move(double dx, double dy) { _x += dx; _y += dy; }

        public double DistanceToPoint(MbCartPoint other)
        {
            var dx = _x - other._x;
            var dy = _y - other._y;
            return System.Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>Do the points coincide within eps along each axis.</summary>
        public bool IsSame(MbCartPoint other, double eps) => System.Math.Abs(_x - other._x) < eps && System.Math.Abs(_y - other._y) < eps;

        /// <summary>Do the points coincide within the kernel's length accuracy (1e-6).</summary>
        public bool Equal(MbCartPoint other) => IsSame(other, 1e-6);
    }
}

namespace Net
{
    /// <summary>Stand-in for MbRect, an axis-aligned box in the plane (its size and moves are plain arithmetic).</summary>
    public class MbRect : MbNativeObject
    {
        private double _xMin = double.MaxValue, _yMin = double.MaxValue, _xMax = -double.MaxValue, _yMax = -double.MaxValue;

        public MbRect() { }

        public MbRect(MbRect other)
        {
            _xMin = other._xMin; _yMin = other._yMin; _xMax = other._xMax; _yMax = other._yMax;
        }

        public double GetXMin() => _xMin;
        public double GetYMin() => _yMin;
        public double GetXMax() => _xMax;
        public double GetYMax() => _yMax;
        public double GetLengthX() => _xMax - _xMin;
        public double GetLengthY() => _yMax - _yMin;

        public void GetCenter(MbCartPoint center)
        {
            center.SetX((_xMin + _xMax) / 2);
            center.SetY((_yMin + _yMax) / 2);
        }

        public void Move(MbVector to)
        {
            _xMin += to.GetX(); _xMax += to.GetX();
            _yMin += to.GetY(); _yMax += to.GetY();
        }

        /// <summary>The kernel's test with its relative tolerance: needs the kernel.</summary>
        public bool ContainsX(double x, double relativeEps) => throw KernelNotAvailable.Exception();

        /// <summary>The kernel's test with its relative tolerance: needs the kernel.</summary>
        public bool ContainsY(double y, double relativeEps) => throw KernelNotAvailable.Exception();
    }
}
