/*
 * Builds the textured sphere that the panorama image is mapped onto, plus the
 * spherical-to-Cartesian conversions shared by the camera and remark positions. Angles here are in
 * radians, unlike CameraController, which converts from degrees before calling GetNormal.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Welletec.Pilot.Camera360.Panorama
{
    public static class GeometryHelper
    {
        /// <summary>
        /// Spherical to Cartesian with phi measured from the Z axis, which the panorama's camera
        /// takes as up (PanoramaControl); stored remark positions use the same axes.
        /// </summary>
        public static Point3D GetPosition(double theta, double phi, double radius)
        {
            // Components are reordered on return, giving (r·sinθ·sinφ, r·cosθ·sinφ, r·cosφ); θ = φ
            // = π/2 with r = 1 gives (1, 0, 0).
            var y = radius * Math.Sin(theta) * Math.Sin(phi);
            var x = radius * Math.Cos(phi);
            var z = radius * Math.Cos(theta) * Math.Sin(phi);
            return new Point3D(y, z, x);
        }

        public static Vector3D GetNormal(double theta, double phi)
        {
            return (Vector3D)GetPosition(theta, phi, 1.0);
        }

        public static Point GetTextureCoordinate(double theta, double phi)
        {
            // Scales both angles to the range 0 to 1: θ = π and φ = π/2 sample the image centre
            // (0.5, 0.5).
            return new Point(theta / (2 * Math.PI), phi / Math.PI);
        }

        public static MeshGeometry3D CreateSphereMesh(int tDiv, int pDiv, double radius)
        {
            var tStep = MathUtils.Deg2Rad(360) / tDiv;
            var pStep = MathUtils.Deg2Rad(180) / pDiv;

            var mesh = new MeshGeometry3D();
            // Each ring holds tDiv + 1 vertices because the seam at θ = 2π is repeated with
            // texture u = 1; tDiv 4 and pDiv 2 give 15 vertices.
            for (var pi = 0; pi <= pDiv; pi++)
            {
                var phi = pi * pStep;
                for (var ti = 0; ti <= tDiv; ti++)
                {
                    var theta = ti * tStep;

                    mesh.Positions.Add(GetPosition(theta, phi, radius));
                    mesh.Normals.Add(GetNormal(theta, phi));
                    mesh.TextureCoordinates.Add(GetTextureCoordinate(theta, phi));
                }
            }

            for (var pi = 0; pi < pDiv; pi++)
            {
                for (var ti = 0; ti < tDiv; ti++)
                {
                    var x0 = ti;
                    var x1 = ti + 1;
                    // y0 and y1 are the first vertex indices of this ring and the next; each cell
                    // becomes two triangles, so tDiv 4 and pDiv 2 give 16 triangles and 48
                    // indices.
                    var y0 = pi * (tDiv + 1);
                    var y1 = (pi + 1) * (tDiv + 1);

                    mesh.TriangleIndices.Add(x0 + y0);
                    mesh.TriangleIndices.Add(x0 + y1);
                    mesh.TriangleIndices.Add(x1 + y0);

                    mesh.TriangleIndices.Add(x1 + y0);
                    mesh.TriangleIndices.Add(x0 + y1);
                    mesh.TriangleIndices.Add(x1 + y1);
                }
            }

            // A frozen mesh can no longer be modified and can be shared across threads.
            mesh.Freeze();
            return mesh;
        }
    }
}
