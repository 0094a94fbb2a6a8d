/*
 * Builds a WPF camera's view and projection matrices explicitly, in row-vector form, so callers
 * can chain them with viewport transforms and invert the result. Matrix cameras return their
 * stored matrices. Views are computed for any ProjectionCamera, and projections for perspective
 * and orthographic cameras. Any other camera type throws PilotException.
 */
using System;
using System.Windows.Media.Media3D;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Camera360.Panorama.Geometry3D.Helpers
{
    static class CameraHelper
    {
        public static Matrix3D GetViewMatrix(this Camera camera)
        {
            if (camera == null)
                throw new ArgumentNullException("camera");

            if (camera is MatrixCamera)
                return ((MatrixCamera)camera).ViewMatrix;

            if (camera is ProjectionCamera)
            {
                // Current OpenTK Matrix4.LookAt implementation

                var projCamera = (ProjectionCamera)camera;

                // z points opposite the look direction, x = up × z and y = z × x complete the
                // frame, and the last row moves the eye to the origin.
                var z = -projCamera.LookDirection;
                z.Normalize();

                // If UpDirection is parallel to LookDirection, this cross product is zero and
                // normalizing yields NaN components; ScreenGeometryBuilder skips updates when M11
                // is NaN.
                var x = Vector3D.CrossProduct(projCamera.UpDirection, z);
                x.Normalize();

                var y = Vector3D.CrossProduct(z, x);

                var eye = (Vector3D)projCamera.Position;

                return new Matrix3D(x.X, y.X, z.X, 0,
                                            x.Y, y.Y, z.Y, 0,
                                            x.Z, y.Z, z.Z, 0,
                                            -Vector3D.DotProduct(x, eye), -Vector3D.DotProduct(y, eye), -Vector3D.DotProduct(z, eye), 1);
            }

            throw new PilotException("Unknown camera type.");
        }

        public static Matrix3D GetProjectionMatrix(this Camera camera, double aspectRatio)
        {
            if (camera == null)
                throw new ArgumentNullException("camera");

            if (camera is PerspectiveCamera)
            {
                // Current OpenTK Matrix4.CreatePerspectiveFieldOfView implementation

                var perspCamera = (PerspectiveCamera)camera;

                // WPF's FieldOfView is horizontal in degrees, so 1/tan(fov/2) scales X (M11) and
                // that value times width/height scales Y (M22). For example, 90° at aspect 2 gives
                // 1 and 2.
                var yscale = 1.0/Math.Tan((Math.PI*perspCamera.FieldOfView)/360.0);

                var xscale = yscale*aspectRatio;

                var near = perspCamera.NearPlaneDistance;
                var far = perspCamera.FarPlaneDistance;

                // As far grows without limit, far/(near-far) tends to -1, so -1 is used directly.
                // offset = near·x makes view depth -near map to 0 and -far map to 1 after division
                // by w = -z.
                var x = double.IsPositiveInfinity(far) ? -1.0 : far/(near - far);
                var offset = near*x;

                return new Matrix3D(yscale, 0, 0, 0,
                                            0, xscale, 0, 0,
                                            0, 0, x, -1,
                                            0, 0, offset, 0);
            }

            if (camera is OrthographicCamera)
            {
                // Current OpenTK Matrix4.CreateOrthographic implementation

                var orthoCamera = (OrthographicCamera)camera;

                // Width is the visible width in world units: X scales by 2/Width and Y by that
                // times the aspect ratio.
                var xscale = 2.0/orthoCamera.Width;
                var yscale = xscale*aspectRatio;

                var near = orthoCamera.NearPlaneDistance;
                var far = orthoCamera.FarPlaneDistance;
                if (double.IsPositiveInfinity(far))
                    far = near*100000;

                // z' = (z + near)/(near - far) maps view depth -near to 0 and -far to 1; an
                // infinite far plane was replaced above by near × 100000 to keep this finite.
                var z = 1/(near - far);

                return new Matrix3D(xscale, 0, 0, 0,
                                            0, yscale, 0, 0,
                                            0, 0, z, 0,
                                            0, 0, near*z, 1);
            }

            if (camera is MatrixCamera)
                return ((MatrixCamera)camera).ProjectionMatrix;

            throw new PilotException("Unknown camera type.");
        }
    }
}
