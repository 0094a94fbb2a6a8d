/*
 * Wraps WPF geometry as a frozen, comparable value: each constructor clones the source, keeps its
 * string form (taken before the rounded transform is set) as a hash key, and attaches a rounded
 * copy of its transform, so two shapes match when string and rounded placement match.
 * ProtoGeometryEx also keeps an earlier geometry and can compare shapes by a point set under a
 * distance tolerance. PointEx and PointComparer supply that tolerance-based point equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Welletec.Pilot.DocumentComparer
{
    public class ProtoGeometry
    {
        public Geometry PathGeometry { get; private set; }
        public Matrix GMatrix { get; private set; }
        public string GHash { get; private set; }

        public ProtoGeometry(Transform transform, Path path)
        {
            // Cloning lets the transform be replaced and the result frozen without altering the
            // path's own geometry.
            PathGeometry = path.Data.Clone();
            GHash = PathGeometry.ToString();
            // Rounding lets tiny floating-point differences in placement compare equal, e.g. M11
            // of 0.99998 and 1.00001 both become 1.
            GMatrix = RoundMatrix(transform.Value, 2);
            PathGeometry.Transform = new MatrixTransform(GMatrix);
            PathGeometry.Freeze();
        }

        public ProtoGeometry(Geometry geometry)
        {
            PathGeometry = geometry.Clone();
            GHash = PathGeometry.ToString();
            GMatrix = RoundMatrix(geometry.Transform.Value, 2);
            PathGeometry.Transform = new MatrixTransform(GMatrix);
            PathGeometry.Freeze();
        }

        /// <summary>
        /// Scale, skew and OffsetY terms are rounded to precision decimal places, e.g. 12.3456
        /// becomes 12.35 with precision 2.
        /// </summary>
        private Matrix RoundMatrix(Matrix m, int precision)
        {
            return new Matrix
            {
                M11 = Math.Round(m.M11, precision),
                M12 = Math.Round(m.M12, precision),
                M21 = Math.Round(m.M21, precision),
                M22 = Math.Round(m.M22, precision),
                OffsetX = Math.Round(m.OffsetX),
                OffsetY = Math.Round(m.OffsetY, precision),
            };
        }

        public override bool Equals(object obj)
        {
            var pg2 = obj as ProtoGeometry;
            if (pg2 == null)
                return false;
            // Equality here depends on both the path data and the rounded matrix.
            return GHash.Equals(pg2.GHash) && GMatrix.Equals(pg2.GMatrix);
        }

        /// <summary>
        /// Hashing only the string keeps equal objects in the same bucket, since Equals also
        /// requires equal strings.
        /// </summary>
        public override int GetHashCode()
        {
            return GHash.GetHashCode();
        }
    }

    public class ProtoGeometryEx : ProtoGeometry
    {
        public ProtoGeometry ExProtoGeometry;
        public HashSet<PointEx> PointSet;

        public ProtoGeometryEx(ProtoGeometry oldGeometry, Geometry geometry)
            : base(geometry)
        {
            ExProtoGeometry = oldGeometry;
        }

        /// <summary>
        /// Must run on both objects before Equality, which reads PointSet. Points closer than
        /// tolerance can collapse into one set entry, because PointEx equality is distance-based
        /// and every PointEx hashes alike.
        /// </summary>
        public void SetPoints(List<Point> points, double tolerance)
        {
            PointSet = new HashSet<PointEx>(points.Select(l => new PointEx(l, tolerance)));
        }

        /// <summary>
        /// Shapes match when their sets have the same size and every distinct point here lies
        /// within 8 units of some point in pg2. The check runs one way only: it looks for points
        /// here without a partner in pg2.
        /// </summary>
        public bool Equality(ProtoGeometryEx pg2)
        {
            if (PointSet.Count != pg2.PointSet.Count)
                return false;
            if (PointSet.Except(pg2.PointSet, new PointComparer(8)).ToList().Count > 0)
                return false;
            return true;
        }

        /// <summary>
        /// Unlike the base class, this match ignores the matrix and compares only the string form.
        /// </summary>
        public override bool Equals(object obj)
        {
            var pg2 = obj as ProtoGeometryEx;
            if (pg2 == null)
                return false;
            return GHash.Equals(pg2.GHash);
        }

        public override int GetHashCode()
        {
            return GHash.GetHashCode();
        }

        public class PointComparer : IEqualityComparer<PointEx>
        {
            private readonly double _tolerance;

            public PointComparer(double tolerance)
            {
                _tolerance = tolerance;
            }

            public bool Equals(PointEx x, PointEx y)
            {
                if ((x.Point - y.Point).Length < _tolerance)
                    return true;
                return false;
            }

            /// <summary>
            /// A constant hash puts every point in one bucket, so lookups fall back to the
            /// tolerance test in Equals. Any exact hash would split points that are close but not
            /// identical.
            /// </summary>
            public int GetHashCode(PointEx obj)
            {
                return 1;
            }
        }
    }


    /// <summary>
    /// Two instances are equal when less than this instance's Tolerance apart, e.g. (0,0) and
    /// (0,0.3) with Tolerance 0.5.
    /// </summary>
    public class PointEx
    {
        public Point Point;
        public double Tolerance;

        public PointEx(Point point, double tolerance)
        {
            Point = point;
            Tolerance = tolerance;
        }

        public override bool Equals(object obj)
        {
            var pg2 = obj as PointEx;
            if (pg2 == null)
                return false;
            if ((Point - pg2.Point).Length < Tolerance)
                return true;
            return false;
        }

        /// <summary>
        /// Constant for the same reason as PointComparer: nearby points must reach the distance
        /// test in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return 1;
        }
    }
}
