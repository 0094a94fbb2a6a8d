using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Welletec.Pilot.Camera360.Panorama.Geometry3D.Helpers
{
    /// <summary>
    /// Where a 3D visual stands: the viewport it is shown in, and the transform from its own
    /// coordinates to the viewport's pixels.
    /// </summary>
    static class Visual3DHelper
    {
        /// <summary>
        /// The Viewport3D holding the visual, or null while the visual is in none.
        /// </summary>
        public static Viewport3D GetViewport3D(this Visual3D visual)
        {
            WalkToViewport(visual, out Viewport3DVisual viewportVisual, out _);
            return viewportVisual == null ? null : VisualTreeHelper.GetParent(viewportVisual) as Viewport3D;
        }

        public static bool IsAttachedToViewport3D(this Visual3D visual)
        {
            WalkToViewport(visual, out Viewport3DVisual viewportVisual, out _);
            return viewportVisual != null;
        }

        /// <summary>
        /// The visual's transforms and those of the visuals holding it, then the camera's and the
        /// viewport's: a point of the visual to its pixel. A matrix of NaN while the visual is in
        /// no viewport.
        /// </summary>
        public static Matrix3D GetViewportTransform(this Visual3D visual)
        {
            WalkToViewport(visual, out Viewport3DVisual viewportVisual, out Matrix3D modelTransform);
            if (viewportVisual == null)
                return new Matrix3D(double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN,
                    double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN);

            modelTransform.Append(viewportVisual.GetTotalTransform());
            return modelTransform;
        }

        /// <summary>
        /// Goes up from the visual to the Viewport3DVisual holding it, gathering the transforms of
        /// the 3D visuals on the way (the visual's own first, as WPF applies them).
        /// </summary>
        private static void WalkToViewport(Visual3D visual, out Viewport3DVisual viewportVisual, out Matrix3D modelTransform)
        {
            modelTransform = Matrix3D.Identity;
            viewportVisual = null;
            System.Windows.DependencyObject current = visual;
            while (current != null)
            {
                if (current is Viewport3DVisual found)
                {
                    viewportVisual = found;
                    return;
                }

                if (current is Visual3D visual3D && visual3D.Transform != null)
                    modelTransform.Append(visual3D.Transform.Value);

                current = VisualTreeHelper.GetParent(current);
            }
        }
    }
}
