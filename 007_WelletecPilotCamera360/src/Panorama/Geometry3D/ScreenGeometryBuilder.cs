/*
 * Keeps the matrices between a visual's own 3D space, projection space and screen pixels, which
 * billboard builders need to place vertices in screen units.
 */
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Welletec.Pilot.Camera360.Panorama.Geometry3D.Extensions;
using Welletec.Pilot.Camera360.Panorama.Geometry3D.Helpers;

namespace Welletec.Pilot.Camera360.Panorama.Geometry3D
{
     abstract class ScreenGeometryBuilder
    {
        protected readonly Visual3D _visual;

        protected Matrix3D _screenToVisual; // From screen to visual
        protected Matrix3D _visualToScreen; // From visual to screen

        protected Matrix3D _visualToProjection; // From visual to projection
        protected Matrix3D _projectionToScreen; // From projection to screen

        private Viewport3D _viewport;

        protected ScreenGeometryBuilder(Visual3D visual)
        {
            _visual = visual;
        }

        /// <summary>
        /// Returns true only when new matrices were stored. It returns false when the transform is
        /// NaN, singular or unchanged since the last call, or when the projection-to-screen matrix
        /// is singular, so callers can skip rebuilding. visualToProjection is visualToScreen times
        /// the inverse of projection × viewport.
        /// </summary>
        public bool UpdateTransforms()
        {
            var visualToScreen = _visual.GetViewportTransform();

            if (double.IsNaN(visualToScreen.M11)) return false;
            if (!visualToScreen.HasInverse) return false;
            if (visualToScreen == _visualToScreen) return false;

            // The viewport is looked up once and then reused.
            if (_viewport == null)
                _viewport = _visual.GetViewport3D();

            Matrix3D projectionToScreen = _viewport.GetProjectionMatrix()*_viewport.GetViewportTransform();
            if (!projectionToScreen.HasInverse) return false;

            Matrix3D visualToProjection = visualToScreen*projectionToScreen.Inverse();

            _visualToScreen = visualToScreen;
            _screenToVisual = visualToScreen.Inverse();

            _projectionToScreen = projectionToScreen;
            _visualToProjection = visualToProjection;

            return true;
        }
    }
}
