/*
 * Extension methods that compose the world-to-screen matrix of a 3D viewport: the inverse camera
 * transform, then view, then projection, then a mapping from normalized device coordinates to
 * pixels. Overloads cover both Viewport3DVisual and Viewport3D.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace Welletec.Pilot.Camera360.Panorama.Geometry3D.Helpers
{
    static class Viewport3DHelper
    {
        /// <summary>
        /// Maps x from -1..1 onto Viewport.X..X+Width and flips y so +1 lands at the top; for
        /// example, with width 800, x=0 goes to X+400.
        /// </summary>
        public static Matrix3D GetViewportTransform(this Viewport3DVisual viewport3DVisual)
        {
            return new Matrix3D(
                viewport3DVisual.Viewport.Width / 2.0, 0, 0, 0,
                0, -viewport3DVisual.Viewport.Height / 2.0, 0, 0,
                0, 0, 1, 0,
                viewport3DVisual.Viewport.X + viewport3DVisual.Viewport.Width / 2.0, viewport3DVisual.Viewport.Y + viewport3DVisual.Viewport.Height / 2.0, 0, 1);
        }

        public static Matrix3D GetTotalTransform(this Viewport3DVisual viewport3DVisual)
        {
            var matrix = viewport3DVisual.GetCameraTransform();
            matrix.Append(viewport3DVisual.GetViewportTransform());

            return matrix;
        }

        public static Matrix3D GetCameraTransform(this Viewport3DVisual viewport3DVisual)
        {
            Camera camera = viewport3DVisual.Camera;

            // A zero-height viewport makes this ratio infinite, or NaN when the width is also
            // zero.
            double aspectRatio = viewport3DVisual.Viewport.Size.Width / viewport3DVisual.Viewport.Size.Height;

            return camera.GetTotalTransform(aspectRatio);
        }

        public static Matrix3D GetTotalTransform(this Camera camera, double aspectRatio)
        {
            var totalTransform = Matrix3D.Identity;
            if (camera == null)
                throw new ArgumentNullException("camera");

            // Camera.Transform places the camera in the world, so its inverse is applied to world
            // points first; a singular transform throws.
            if (camera.Transform != null)
            {
                Matrix3D t = camera.Transform.Value;
                if (!t.HasInverse)
                    throw new Welletec.Pilot.Common.PilotException("Camera transform has no inverse.");

                t.Invert();

                totalTransform.Append(t);
            }

            totalTransform.Append(camera.GetViewMatrix());
            totalTransform.Append(camera.GetProjectionMatrix(aspectRatio));

            return totalTransform;
        }
        public static Matrix3D GetProjectionMatrix(this Viewport3D viewport)
        {
            // Uses the rendered size, which is zero before layout, giving a NaN or infinite ratio.
            return viewport.Camera.GetProjectionMatrix(viewport.ActualWidth / viewport.ActualHeight);
        }

        /// <summary>
        /// Same mapping as the Viewport3DVisual overload, with the origin at the control's top-left
        /// corner and its actual size.
        /// </summary>
        public static Matrix3D GetViewportTransform(this Viewport3D viewport)
        {
            return new Matrix3D(
                viewport.ActualWidth / 2, 0, 0, 0,
                0, -viewport.ActualHeight / 2, 0, 0,
                0, 0, 1, 0,
                viewport.ActualWidth / 2, viewport.ActualHeight / 2, 0, 1);
        }
    }
}
