using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Bim.ParserCore
{
    /// <summary>Вершина контура сетки.</summary>
    public struct ContourVertex
    {
        public Vec3 Position;
        public object Data;

        public ContourVertex(Vec3 position, object data = null)
        {
            Position = position;
            Data = data;
        }
    }

    /// <summary>
    /// Ребро треугольника триангулированной сетки: из вершины StartVertexIndex в EndVertexIndex;
    /// AdjacentEdge - то же ребро соседнего треугольника (null на границе).
    /// </summary>
    public class BimTriangleEdge
    {
        public BimTriangleEdge(int startVertexIndex, int endVertexIndex)
        {
            StartVertexIndex = startVertexIndex;
            EndVertexIndex = endVertexIndex;
        }

        public int StartVertexIndex { get; }
        public int EndVertexIndex { get; }

        /// <summary>Ключ без направления: большая вершина первой, так что A-B и B-A совпадают.</summary>
        public (int start, int end) Key => (Math.Max(StartVertexIndex, EndVertexIndex), Math.Min(StartVertexIndex, EndVertexIndex));

        public BimTriangleEdge NextEdge { get; set; }
        public BimTriangleEdge AdjacentEdge { get; set; }

        /// <summary>Нормаль треугольника, которому принадлежит ребро.</summary>
        public Vec3 Normal { get; set; }

        /// <summary>Угол в градусах между нормалями этого и соседнего треугольника (0 без соседа).</summary>
        public double AngleDeg
        {
            get
            {
                if (AdjacentEdge == null)
                    return 0;
                var n1 = Normal;
                var n2 = AdjacentEdge.Normal;
                return Vec3.Angle(ref n1, ref n2) * 180.0 / Math.PI;
            }
        }
    }

    /// <summary>
    /// Триангулированная сетка: вершины и треугольники (по три ребра) каждой грани.
    /// </summary>
    public class BimTriangulatedMesh : IDisposable
    {
        public List<ContourVertex> _vertices = new List<ContourVertex>();

        /// <summary>Треугольники по номеру грани.</summary>
        public Dictionary<int, List<BimTriangleEdge[]>> Faces { get; } = new Dictionary<int, List<BimTriangleEdge[]>>();

        public void Dispose()
        {
            _vertices.Clear();
            Faces.Clear();
        }
    }
}
