/*
 * Turns mouse drags and wheel steps into a look direction and field of view for a WPF
 * PerspectiveCamera viewing a panorama. BeginRotation records the press point, and each Rotate
 * call adds the angular change since the previous point to theta and phi, so BeginRotation must
 * come first in every drag. Angles are kept in degrees and turned into a look vector through
 * GeometryHelper.GetNormal. SyncRotation and Reset set the angles directly.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Welletec.Pilot.Camera360.Panorama
{
    internal class CameraController
    {
        private readonly PerspectiveCamera _camera;
        private readonly Func<double> _actualHeight;
        private readonly Func<double> _actualWidth;
        private double _camTheta;
        /// <summary>
        /// Starting at phi 90 matches Reset: GetNormal(0, 90°) gives the look vector (0, 1, 0).
        /// </summary>
        private double _camPhi = 90;

        private Vector3D _previousPosition3D;

        public CameraController(PerspectiveCamera camera, Func<double> actualHeight, Func<double> actualWidth)
        {
            _camera = camera;
            _actualHeight = actualHeight;
            _actualWidth = actualWidth;
        }

        public double Hfov => _camera.FieldOfView;

        /// <summary>
        /// Derives the vertical angle from the horizontal one and the aspect ratio: with
        /// FieldOfView 90 and height/width 0.5, tan 45° = 1, so 2·atan(0.5) ≈ 53.1°.
        /// </summary>
        public double Vfov => 2 * Math.Atan(_actualHeight() / _actualWidth() * Math.Tan(_camera.FieldOfView * Math.PI / 180 / 2)) * 180 / Math.PI;

        public double Theta => _camTheta;

        public double Phi => _camPhi;

        public void Reset()
        {
            SyncRotation(0, 90);
        }

        public void BeginRotation(Point position)
        {
            _previousPosition3D = GetVectorFromPoint(position);
        }

        public void SyncRotation(double theta, double phi)
        {
            _camTheta = theta;
            _camPhi = phi;
            _camera.LookDirection = GeometryHelper.GetNormal(MathUtils.Deg2Rad(_camTheta), MathUtils.Deg2Rad(_camPhi));
        }

        public void Rotate(Point current)
        {
            var currentPosition3D = GetVectorFromPoint(current);

            // Theta changes by the azimuth difference of the two trackball vectors in their X/Y
            // plane, and phi by the change in acos of Z, which carries the vertical screen
            // coordinate.
            var previousTheta = Math.Atan2(_previousPosition3D.Y, _previousPosition3D.X);
            var deltaTheta = Math.Atan2(currentPosition3D.Y, currentPosition3D.X) - previousTheta;
            _camTheta += MathUtils.Rad2Deg(deltaTheta);

            var previousPhi = Math.Acos(_previousPosition3D.Z / 1);
            var deltaPhi = Math.Acos(currentPosition3D.Z / 1) - previousPhi;
            _camPhi += MathUtils.Rad2Deg(deltaPhi);

            _previousPosition3D = currentPosition3D;
            _camera.LookDirection = GeometryHelper.GetNormal(MathUtils.Deg2Rad(_camTheta), MathUtils.Deg2Rad(_camPhi));
        }

        public void Zoom(double delta)
        {
            // A delta of 120 narrows the view by 1.2 degrees, and the result is then clamped to
            // the range 1 to 140.
            _camera.FieldOfView -= delta / 100;
            if (_camera.FieldOfView < 1)
                _camera.FieldOfView = 1;
            else if (_camera.FieldOfView > 140)
                _camera.FieldOfView = 140;
        }

        private Vector3D GetVectorFromPoint(Point point)
        {
            // Maps the point onto a unit virtual trackball: the control's centre becomes (0, 0)
            // and its edges ±1, and Z is clamped to 0 outside the unit circle. The centre gives
            // (0, 1, 0) and the top-left corner (-1, 0, -1), because X, Z, Y are returned in that
            // order so that screen height becomes Z.
            var pointX = point.X / (_actualWidth() / 2);
            var pointY = point.Y / (_actualHeight() / 2);

            pointX--;
            pointY--;
            var pointZsqrt = 1 - pointX * pointX - pointY * pointY;
            var pointZ = pointZsqrt > 0 ? Math.Sqrt(pointZsqrt) : 0;

            return new Vector3D(pointX, pointZ, pointY);
        }
    }
}
