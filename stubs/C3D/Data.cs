// Stand-in for the C3D geometry kernel's .NET wrapper (namespace Net): its plain data types
// (points, vectors, boxes, matrices, tessellation step data). These hold values and do their
// arithmetic here, as the kernel does; nothing of them needs the native kernel.
using System;

namespace Net
{
    /// <summary>Stand-in for MbCartPoint3D, a point in space.</summary>
    public partial class MbCartPoint3D : MbNativeObject
    {
        private double _x, _y, _z;

        public MbCartPoint3D() { }

        public MbCartPoint3D(double x, double y, double z)
        {
            _x = x; _y = y; _z = z;
        }

        public double GetX() => _x;
        public double GetY() => _y;
        public double GetZ() => _z;
        public void SetX(double value) { _x = value; }
        public void SetY(double value) { _y = value; }
        public void SetZ(double value) { _z = value; }
    }

    /// <summary>Stand-in for MbVector3D.</summary>
    public partial class MbVector3D : MbNativeObject
    {
        private double _x, _y, _z;

        public MbVector3D() { }

        public MbVector3D(double x, double y, double z)
        {
            _x = x; _y = y; _z = z;
        }

        public double GetX() => _x;
        public double GetY() => _y;
        public double GetZ() => _z;
        public void SetX(double value) { _x = value; }
        public void SetY(double value) { _y = value; }
        public void SetZ(double value) { _z = value; }
    }

    /// <summary>Stand-in for MbFloatPoint3D (float coordinates).</summary>
    public partial class MbFloatPoint3D : MbNativeObject
    {
        private readonly float _x, _y, _z;

        public MbFloatPoint3D() { }

        public MbFloatPoint3D(double x, double y, double z)
        {
            _x = (float)x; _y = (float)y; _z = (float)z;
        }

        public float GetX() => _x;
        public float GetY() => _y;
        public float GetZ() => _z;
    }

    /// <summary>Stand-in for MbFloatVector3D (float coordinates).</summary>
    public partial class MbFloatVector3D : MbNativeObject
    {
        private readonly float _x, _y, _z;

        public MbFloatVector3D() { }

        public float GetX() => _x;
        public float GetY() => _y;
        public float GetZ() => _z;
    }

    /// <summary>
    /// Stand-in for MbMatrix3D, a 4x4 transformation matrix with the translation in row 3
    /// (points are row vectors: p' = p * M). New matrices are the identity.
    /// </summary>
    public partial class MbMatrix3D : MbNativeObject
    {
        private readonly double[,] _el = new double[4, 4];

        public MbMatrix3D()
        {
            for (var i = 0; i < 4; i++)
                _el[i, i] = 1;
        }

        public double El(uint row, uint column) => _el[row, column];

        public void El(uint row, uint column, double value) => _el[row, column] = value;

        /// <summary>This = this * other.</summary>
        public MbMatrix3D Multiply(MbMatrix3D other)
        {
            var result = new double[4, 4];
            for (var i = 0; i < 4; i++)
                for (var j = 0; j < 4; j++)
                    for (var k = 0; k < 4; k++)
                        result[i, j] += _el[i, k] * other._el[k, j];
            Array.Copy(result, _el, 16);
            return this;
        }

        internal void Apply(double x, double y, double z, out double rx, out double ry, out double rz)
        {
            var w = x * _el[0, 3] + y * _el[1, 3] + z * _el[2, 3] + _el[3, 3];
            if (w == 0)
                w = 1;
            rx = (x * _el[0, 0] + y * _el[1, 0] + z * _el[2, 0] + _el[3, 0]) / w;
            ry = (x * _el[0, 1] + y * _el[1, 1] + z * _el[2, 1] + _el[3, 1]) / w;
            rz = (x * _el[0, 2] + y * _el[1, 2] + z * _el[2, 2] + _el[3, 2]) / w;
        }
    }

    /// <summary>Stand-in for MbPlacement3D, a local coordinate system (new ones are the global one).</summary>
    public partial class MbPlacement3D : MbNativeObject
    {
        private readonly MbMatrix3D _matrix = new MbMatrix3D();

        /// <summary>Writes the matrix from this system to the global one into the given matrix.</summary>
        public void GetMatrixFrom(MbMatrix3D matrix)
        {
            for (uint i = 0; i < 4; i++)
                for (uint j = 0; j < 4; j++)
                    matrix.El(i, j, _matrix.El(i, j));
        }
    }

    /// <summary>
    /// Stand-in for MbCube, an axis-aligned box. A new box is empty, as the kernel makes it: its
    /// minimum is +MaxValue and its maximum -MaxValue, so merging a box into it gives that box.
    /// </summary>
    public partial class MbCube : MbNativeObject
    {
        private double _xMin, _yMin, _zMin, _xMax, _yMax, _zMax;

        public MbCube()
        {
            _xMin = _yMin = _zMin = double.MaxValue;
            _xMax = _yMax = _zMax = -double.MaxValue;
        }

        public MbCube(double xMin, double yMin, double zMin, double xMax, double yMax, double zMax)
        {
            _xMin = System.Math.Min(xMin, xMax); _xMax = System.Math.Max(xMin, xMax);
            _yMin = System.Math.Min(yMin, yMax); _yMax = System.Math.Max(yMin, yMax);
            _zMin = System.Math.Min(zMin, zMax); _zMax = System.Math.Max(zMin, zMax);
        }

        public MbCube(MbCube other)
        {
            _xMin = other._xMin; _yMin = other._yMin; _zMin = other._zMin;
            _xMax = other._xMax; _yMax = other._yMax; _zMax = other._zMax;
        }

        public double GetXMin() => _xMin;
        public double GetYMin() => _yMin;
        public double GetZMin() => _zMin;
        public double GetXMax() => _xMax;
        public double GetYMax() => _yMax;
        public double GetZMax() => _zMax;

        public void SetXMin(double value) { _xMin = value; }
        public void SetYMin(double value) { _yMin = value; }
        public void SetZMin(double value) { _zMin = value; }
        public void SetXMax(double value) { _xMax = value; }
        public void SetYMax(double value) { _yMax = value; }
        public void SetZMax(double value) { _zMax = value; }

        public double GetLengthX() => _xMax - _xMin;
        public double GetLengthY() => _yMax - _yMin;
        public double GetLengthZ() => _zMax - _zMin;

        public double GetVolume() => GetLengthX() * GetLengthY() * GetLengthZ();

        public double GetDiagonal() => System.Math.Sqrt(GetLengthX() * GetLengthX() + GetLengthY() * GetLengthY() + GetLengthZ() * GetLengthZ());

        public MbVector3D SemiDiagonal() => new MbVector3D(GetLengthX() / 2, GetLengthY() / 2, GetLengthZ() / 2);

        public MbCartPoint3D Centre() => new MbCartPoint3D((_xMin + _xMax) / 2, (_yMin + _yMax) / 2, (_zMin + _zMax) / 2);

        /// <summary>Do the boxes overlap, each widened by eps.</summary>
        public bool Intersect(MbCube other, double eps)
        {
            return _xMin - eps <= other._xMax + eps && other._xMin - eps <= _xMax + eps &&
                   _yMin - eps <= other._yMax + eps && other._yMin - eps <= _yMax + eps &&
                   _zMin - eps <= other._zMax + eps && other._zMin - eps <= _zMax + eps;
        }

        /// <summary>Replaces the box by the box around its eight transformed corners.</summary>
        public void Transform(MbMatrix3D matrix)
        {
            double nxMin = double.MaxValue, nyMin = double.MaxValue, nzMin = double.MaxValue;
            double nxMax = double.MinValue, nyMax = double.MinValue, nzMax = double.MinValue;
            foreach (var x in new[] { _xMin, _xMax })
                foreach (var y in new[] { _yMin, _yMax })
                    foreach (var z in new[] { _zMin, _zMax })
                    {
                        matrix.Apply(x, y, z, out var rx, out var ry, out var rz);
                        nxMin = System.Math.Min(nxMin, rx); nyMin = System.Math.Min(nyMin, ry); nzMin = System.Math.Min(nzMin, rz);
                        nxMax = System.Math.Max(nxMax, rx); nyMax = System.Math.Max(nyMax, ry); nzMax = System.Math.Max(nzMax, rz);
                    }
            _xMin = nxMin; _yMin = nyMin; _zMin = nzMin;
            _xMax = nxMax; _yMax = nyMax; _zMax = nzMax;
        }
    }

    /// <summary>Stand-in for MbStepData, the tessellation step parameters (held, not used here).</summary>
    public partial class MbStepData : MbNativeObject
    {
        public double Sag { get; private set; }
        public double Angle { get; private set; }
        public double Length { get; private set; }
        public ulong MaxCount { get; private set; }
        public MbeStepType StepType { get; private set; }

        public void SetSag(double sag) => Sag = sag;
        public void SetAngle(double angle) => Angle = angle;
        public void SetLength(double length) => Length = length;
        public void SetMaxCount(ulong count) => MaxCount = count;
        public void SetStepType(MbeStepType type, bool exact) => StepType = type;
    }

    /// <summary>Stand-in for MbFormNote (what a mesh calculation keeps).</summary>
    public partial class MbFormNote : MbNativeObject
    {
    }

    /// <summary>Stand-in for MbCreator (a construction history step).</summary>
    public partial class MbCreator : MbNativeObject
    {
    }
}

namespace Net
{
    public partial class MbVector3D
    {
        public MbVector3D(MbVector3D other) { _x = other._x; _y = other._y; _z = other._z; }

        public double Length() => System.Math.Sqrt(_x * _x + _y * _y + _z * _z);

        /// <summary>Scales the vector to unit length; false (and unchanged) for a zero vector.</summary>
        public bool Normalize()
        {
            var length = Length();
            if (length < 1e-16)
                return false;
            _x /= length; _y /= length; _z /= length;
            return true;
        }

        public MbVector3D GetNormalized()
        {
            var copy = new MbVector3D(_x, _y, _z);
            copy.Normalize();
            return copy;
        }

        public void Add(MbVector3D other)
        {
            _x += other._x; _y += other._y; _z += other._z;
        }
    }

    public partial class MbPlacement3D
    {
        /// <summary>A placement from its origin and Z axis: the kernel picks the X axis, so this needs the kernel.</summary>
        public MbPlacement3D() { }

        public MbPlacement3D(MbCartPoint3D origin, MbVector3D axisZ, bool left) => throw KernelNotAvailable.Exception();

        /// <summary>A placement at the origin with the global axes.</summary>
        public MbPlacement3D(MbCartPoint3D origin)
        {
            SetRow(3, origin.GetX(), origin.GetY(), origin.GetZ());
        }

        /// <summary>A placement from its origin and Z axis: the kernel picks the X axis, so this needs the kernel.</summary>
        public MbPlacement3D(MbCartPoint3D origin, MbVector3D axisZ) => throw KernelNotAvailable.Exception();

        /// <summary>A right-handed placement: Z as given, X the given X made normal to Z, Y = Z x X.</summary>
        public MbPlacement3D(MbCartPoint3D origin, MbVector3D axisZ, MbVector3D axisX)
        {
            var z = axisZ.GetNormalized();
            var dot = axisX.GetX() * z.GetX() + axisX.GetY() * z.GetY() + axisX.GetZ() * z.GetZ();
            var x = new MbVector3D(axisX.GetX() - dot * z.GetX(), axisX.GetY() - dot * z.GetY(), axisX.GetZ() - dot * z.GetZ());
            if (!x.Normalize())
                throw new ArgumentException("The X axis is parallel to the Z axis.");
            var y = new MbVector3D(z.GetY() * x.GetZ() - z.GetZ() * x.GetY(), z.GetZ() * x.GetX() - z.GetX() * x.GetZ(), z.GetX() * x.GetY() - z.GetY() * x.GetX());
            SetRow(0, x.GetX(), x.GetY(), x.GetZ());
            SetRow(1, y.GetX(), y.GetY(), y.GetZ());
            SetRow(2, z.GetX(), z.GetY(), z.GetZ());
            SetRow(3, origin.GetX(), origin.GetY(), origin.GetZ());
        }

        private void SetRow(uint row, double a, double b, double c)
        {
            _matrix.El(row, 0, a); _matrix.El(row, 1, b); _matrix.El(row, 2, c);
        }

        public MbCartPoint3D GetOrigin() => new MbCartPoint3D(_matrix.El(3, 0), _matrix.El(3, 1), _matrix.El(3, 2));
        public MbVector3D GetAxisX() => new MbVector3D(_matrix.El(0, 0), _matrix.El(0, 1), _matrix.El(0, 2));
        public MbVector3D GetAxisY() => new MbVector3D(_matrix.El(1, 0), _matrix.El(1, 1), _matrix.El(1, 2));
        public MbVector3D GetAxisZ() => new MbVector3D(_matrix.El(2, 0), _matrix.El(2, 1), _matrix.El(2, 2));
    }
}

namespace Net
{
    public partial class MbCartPoint3D
    {
        /// <summary>Do the points coincide within eps along each axis.</summary>
        public bool IsSame(MbCartPoint3D other, double eps) =>
            System.Math.Abs(_x - other._x) < eps && System.Math.Abs(_y - other._y) < eps && System.Math.Abs(_z - other._z) < eps;
    }
}

namespace Net
{
    public partial class MbCartPoint3D
    {
        public MbCartPoint3D(MbCartPoint3D other) { _x = other._x; _y = other._y; _z = other._z; }

        public MbCartPoint3D(MbVector3D vector) { _x = vector.GetX(); _y = vector.GetY(); _z = vector.GetZ(); }

        /// <summary>The squared distance.</summary>
        public double DistanceToPoint2(MbCartPoint3D ver)
        {
            var dx = _x - ver._x; var dy = _y - ver._y; var dz = _z - ver._z;
            return dx * dx + dy * dy + dz * dz;
        }

        /// <summary>Moves the point by the matrix (p' = p * M).</summary>
        public void Transform(MbMatrix3D matrix)
        {
            matrix.Apply(_x, _y, _z, out var x, out var y, out var z);
            _x = x; _y = y; _z = z;
        }
    }

    public partial class MbVector3D
    {
        /// <summary>Adds the vector product a x b to this vector.</summary>
        public void AddVecM(MbVector3D a, MbVector3D b)
        {
            _x += a._y * b._z - a._z * b._y;
            _y += a._z * b._x - a._x * b._z;
            _z += a._x * b._y - a._y * b._x;
        }
    }

    public partial class MbMatrix3D
    {
        /// <summary>Sets the translation (row 3).</summary>
        public void SetOffset(MbCartPoint3D offset)
        {
            _el[3, 0] = offset.GetX(); _el[3, 1] = offset.GetY(); _el[3, 2] = offset.GetZ();
        }

        /// <summary>Scales the three axis rows.</summary>
        public void ScaleAxes(double scale)
        {
            for (var i = 0; i < 3; i++)
                for (var j = 0; j < 3; j++)
                    _el[i, j] *= scale;
        }

        /// <summary>This = first * second.</summary>
        public MbMatrix3D Multiply(MbMatrix3D first, MbMatrix3D second)
        {
            var result = new double[4, 4];
            for (var i = 0; i < 4; i++)
                for (var j = 0; j < 4; j++)
                    for (var k = 0; k < 4; k++)
                        result[i, j] += first._el[i, k] * second._el[k, j];
            Array.Copy(result, _el, 16);
            return this;
        }

        /// <summary>Writes the inverse of this matrix into inverse; false (inverse untouched) for a singular matrix.</summary>
        public bool Div(MbMatrix3D inverse)
        {
            var a = (double[,])_el.Clone();
            var b = new double[4, 4];
            for (var i = 0; i < 4; i++)
                b[i, i] = 1;
            for (var col = 0; col < 4; col++)
            {
                var pivot = col;
                for (var row = col + 1; row < 4; row++)
                    if (System.Math.Abs(a[row, col]) > System.Math.Abs(a[pivot, col]))
                        pivot = row;
                if (System.Math.Abs(a[pivot, col]) < 1e-300)
                    return false;
                for (var k = 0; k < 4; k++)
                {
                    (a[col, k], a[pivot, k]) = (a[pivot, k], a[col, k]);
                    (b[col, k], b[pivot, k]) = (b[pivot, k], b[col, k]);
                }
                var d = a[col, col];
                for (var k = 0; k < 4; k++)
                {
                    a[col, k] /= d;
                    b[col, k] /= d;
                }
                for (var row = 0; row < 4; row++)
                {
                    if (row == col)
                        continue;
                    var f = a[row, col];
                    for (var k = 0; k < 4; k++)
                    {
                        a[row, k] -= f * a[col, k];
                        b[row, k] -= f * b[col, k];
                    }
                }
            }
            Array.Copy(b, inverse._el, 16);
            return true;
        }
    }
}
