/*
 * Turns billboards into mesh vertices that keep a fixed size on screen. Each anchor is projected
 * to screen space, the quad's corners are offset there, and the corners are mapped back into the
 * visual's own 3D space. It uses the matrices stored by ScreenGeometryBuilder.UpdateTransforms, so
 * those must be current before GetPositions runs. CreateIndices supplies the matching triangle
 * list of four vertices and two triangles per billboard.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Welletec.Pilot.Camera360.Panorama.Geometry3D.Billboards
{
    class BillboardGeometryBuilder : ScreenGeometryBuilder
    {
        public BillboardGeometryBuilder(Visual3D visual) : base(visual) { }

        /// <summary>
        /// For n quads this emits triangles (0,1,2) and (2,3,0) over vertices 4i..4i+3; for
        /// example, n=2 gives 0,1,2,2,3,0,4,5,6,6,7,4. The vertex order must match the corner order
        /// of GetPositions. The collection is frozen, so it is read-only and can be shared.
        /// </summary>
        public static Int32Collection CreateIndices(int n)
        {
            var indices = new Int32Collection(n * 6);
            for (int i = 0; i < n; i++)
            {
                indices.Add(i * 4);
                indices.Add(i * 4 + 1);
                indices.Add(i * 4 + 2);
                indices.Add(i * 4 + 2);
                indices.Add(i * 4 + 3);
                indices.Add(i * 4);
            }

            indices.Freeze();
            return indices;
        }

        public Point3DCollection GetPositions(IList<Billboard> billboards, Vector offset)
        {
            var positions = new Point3DCollection(billboards.Count * 4);

            foreach (Billboard billboard in billboards)
            {
                Point4D temp;
                // A nonzero WorldDepthOffset is added to Z in projection space before the viewport
                // mapping; with zero, the anchor goes straight to screen space.
                if (!billboard.WorldDepthOffset.Equals(0))
                {
                    Point4D projectionPoint = (Point4D)billboard.Position * _visualToProjection;
                    temp = new Point4D(projectionPoint.X,
                                       projectionPoint.Y,
                                       projectionPoint.Z + billboard.WorldDepthOffset,
                                       projectionPoint.W) * _projectionToScreen;
                }
                else
                {
                    temp = (Point4D)billboard.Position * _visualToScreen;
                }

                // W is kept rather than divided out. Adding extent times W to X, and subtracting
                // DepthOffset times W from Z, shifts the corner by exactly those screen units
                // after the later division by W, whatever the anchor's distance.
                double scale = temp.W;
                double posX = temp.X;
                double posY = temp.Y;
                double posZ = temp.Z - billboard.DepthOffset * scale;

                // Corners come out left-bottom, right-bottom, right-top, left-top, the order the
                // triangle indices and the caller's texture coordinates assume; offset shifts all
                // four in screen units.
                Point4D p0 = new Point4D(posX + (billboard.Left + offset.X) * scale,
                                         posY + (billboard.Bottom + offset.Y) * scale,
                                         posZ,
                                         scale) * _screenToVisual;
                // Dividing by W after the inverse screen transform turns each homogeneous corner
                // back into an ordinary point in the visual's space.
                double invW = 1.0 / p0.W; positions.Add(new Point3D(p0.X * invW, p0.Y * invW, p0.Z * invW));

                Point4D p1 = new Point4D(posX + (billboard.Right + offset.X) * scale,
                                         posY + (billboard.Bottom + offset.Y) * scale,
                                         posZ,
                                         scale) * _screenToVisual;
                invW = 1.0 / p1.W; positions.Add(new Point3D(p1.X * invW, p1.Y * invW, p1.Z * invW));

                Point4D p2 = new Point4D(posX + (billboard.Right + offset.X) * scale,
                                         posY + (billboard.Top + offset.Y) * scale,
                                         posZ,
                                         scale) * _screenToVisual;
                invW = 1.0 / p2.W; positions.Add(new Point3D(p2.X * invW, p2.Y * invW, p2.Z * invW));

                Point4D p3 = new Point4D(posX + (billboard.Left + offset.X) * scale,
                                         posY + (billboard.Top + offset.Y) * scale,
                                         posZ,
                                         scale) * _screenToVisual;
                invW = 1.0 / p3.W; positions.Add(new Point3D(p3.X * invW, p3.Y * invW, p3.Z * invW));
            }
            
            // Frozen so the mesh receives a read-only collection.
            positions.Freeze();
            return positions;
        }
    }
}
