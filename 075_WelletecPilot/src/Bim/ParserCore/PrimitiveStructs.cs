/*
 * Defines small mutable building blocks for mesh data: points, colours, index triangles, edge and
 * face ranges, line segments, an intermediate tessellation container and a vertex offset record.
 * Triangles and line segments refer to vertices by integer index, while edges and faces mark index
 * ranges whose length their count methods return. TessellationP collects vertices, normals,
 * triangles and segments, and its dictionary maps each vertex to an index. MeshCompensationData
 * turns a stored vertex shift into the opposite translation, e.g. a shift of (10,0,-5) becomes a
 * move by (-10,0,5).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common.Geometry;
using Xbim.Tessellator;
namespace Welletec.Pilot.Bim.ParserCore
{
    public class Point
    {
        public float _x = 0;
        public float _y = 0;
        public float _z = 0;
        public Point()
        {
        }
        public Point(float x, float y, float z)
        {
            _x = x;
            _y = y;
            _z = z;
        }
        /// <summary>
        /// Allocates a new array on each read, so writing into it does not change the fields.
        /// </summary>
        public float[] _coords => new[] { _x, _y, _z };
        public bool Equals(Point point)
        {
            // float.Epsilon is the smallest positive float, so in practice each coordinate pair
            // must be exactly equal.
            return Math.Abs(_x - point._x) < float.Epsilon && Math.Abs(_y - point._y) < float.Epsilon &&
                Math.Abs(_z - point._z) < float.Epsilon;
        }
    }

    public class Color
    {
        public float _r = 0;
        public float _g = 0;
        public float _b = 0;
        public float _a = 0;
        /// <summary>
        /// Returns a fresh array in RGBA order on each read.
        /// </summary>
        public float[] _components => new[] { _r, _g, _b, _a };
        public Color()
        {

        }
    }
    public class IndexedTriangle
    {
        public int[] _indices;
        public IndexedTriangle()
        {
            _indices = new int[3];
        }

        /// <summary>
        /// These accessors rely on the three-slot array created by the constructor.
        /// </summary>
        public int _idx0 => _indices[0];
        public int _idx1 => _indices[1];
        public int _idx2 => _indices[2];

        /// <summary>
        /// Compares the triangles as sets: the other triangle's indices are removed from this one's
        /// set, and equality holds when none remain, so (1,2,3) equals (3,1,2).
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is IndexedTriangle t)
            {
                var baseSet = new HashSet<int>(_indices);
                var newSet = new HashSet<int>(t._indices);

                baseSet.ExceptWith(newSet);
                return !baseSet.Any();
            }
            return false;
        }

        public override int GetHashCode()
        {
            // XOR ignores order, so rotated triangles hash alike, which keeps the hash consistent
            // with the set-based Equals; (1,2,3) gives 1^2^3 = 0.
            return _idx0.GetHashCode() ^ _idx1.GetHashCode() ^ _idx2.GetHashCode();
        }
    }

    public class Edge
    {
        public int _start;
        public int _end;
        public int _oposite;
        public Edge()
        {
            _start = -1;
            _end = -1;
        }
        public Edge(int startIndex, int endIndex, int oppositeIndex)
        {
            _start = startIndex;
            _end = endIndex;
            _oposite = oppositeIndex;
        }

        /// <summary>
        /// Returns the range length as end minus start, e.g. a range from 4 to 10 gives 6, and the
        /// default -1,-1 gives 0.
        /// </summary>
        public int GetLineSegmentsCount()
        {
            return (_end - _start);
        }
    }
    public class Face
    {
        public int _start;
        public int _end;
        public Face()
        {
            _start = -1;
            _end = -1;
        }
        public Face(int iStart, int iEnd)
        {
            _start = iStart;
            _end = iEnd;
        }

        /// <summary>
        /// Follows the same range rule as Edge, e.g. a range from 0 to 12 counts 12 triangles.
        /// </summary>
        public int GetTrianglesCount()
        {
            return (_end - _start);
        }
    }
    public class IndexedLineSegment
    {
        public int _idx0;
        public int _idx1;
        public int[] _indices => new[] { _idx0, _idx1 };

        private (int, int) _key = (-1, -1);
        public (int, int) Key
        {
            get
            {
                // A stored key is used when its first item is not -1; otherwise the larger index
                // goes first, so segments 3-7 and 7-3 both give (7,3).
                if (_key.Item1 != -1)
                    return _key;

                var key1 = Math.Max(_idx0, _idx1);
                var key0 = Math.Min(_idx0, _idx1);
                return (key1, key0);
            }
        }
    }

    /// <summary>Промежуточная сетка.</summary>
    public class TessellationP
    {
        /// <summary>Кэш точек.</summary>
        public Dictionary<Vec3, int> IndexedCache;
        /// <summary>Кэш рёбер.</summary>
        public HashSet<(int start, int end)> EdgeCache = new HashSet<(int start, int end)>();
        /// <summary>Линии.</summary>
        public List<IndexedLineSegment> _lineSegments = new List<IndexedLineSegment>();
        /// <summary>Точки.</summary>
        public List<Vec3> _faceVertices2 = new List<Vec3>();
        /// <summary>Треугольники.</summary>
        public List<IndexedTriangle> _triangles = new List<IndexedTriangle>();
        /// <summary>Нормали.</summary>
        public List<Vec3> _normals2 = new List<Vec3>();
        /// <summary>Индексы.</summary>
        public List<int> _indicies = new List<int>();

        /// <summary>Конструктор сетки.</summary>
        /// <param name="precision">Точность.</param>
        public TessellationP(double precision)
        {
            // Vertex keys are compared by a BimVec3EqualityComparer created from the given
            // precision.
            IndexedCache = new Dictionary<Vec3, int>(new BimVec3EqualityComparer(precision));
        }
    }

    /// <summary>Хранит компенсацию данных меша.</summary>
    public class MeshCompensationData
    {
        /// <summary>Пустая ли инфорамция.</summary>
        public bool IsEmpty = true;

        /// <summary>Компенсация.</summary>
        public XbimVector3D MeshVertexCompensation = XbimVector3D.Zero;

        /// <summary>Получить информацию о компенсации.</summary>
        /// <returns>Матрица.</returns>
        public XbimMatrix3D GetAdditionalMeshInstanceOffset()
            => XbimMatrix3D.CreateTranslation(
                -MeshVertexCompensation.X,
                -MeshVertexCompensation.Y,
                -MeshVertexCompensation.Z);
    }
}
