/*
 * Static helpers for adorners over page views. They set a scale transform from the ratio of a new
 * size to the element's own size, rotate a drag delta by an angle, and add or remove adorners on
 * an adorner layer.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Adorners
{
    public static class AdornerHelper
    {
        /// <summary>
        /// Only the axes reported as changed are updated. For example, a width going to 800 over an
        /// element 400 wide gives ScaleX 2 and leaves ScaleY as it was. A zero element size gives
        /// an infinite or NaN scale rather than an exception.
        /// </summary>
        public static void UpdateScaleTransform(SizeChangedEventArgs e, Size adornedElementSize, ScaleTransform transform)
        {
            if (e.WidthChanged)
                transform.ScaleX = e.NewSize.Width/adornedElementSize.Width;
            if (e.HeightChanged)
                transform.ScaleY = e.NewSize.Height/adornedElementSize.Height;
        }

        /// <summary>
        /// This overload always sets both axes.
        /// </summary>
        public static void UpdateScaleTransform(Size newSize, Size adornedElementSize, ScaleTransform transform)
        {
            transform.ScaleX = newSize.Width / adornedElementSize.Width;
            transform.ScaleY = newSize.Height / adornedElementSize.Height;
        }

        /// <summary>
        /// Rotates the drag delta (dx, dy) by angleRadians. For example, at π/2 a drag of (10, 0)
        /// becomes about (0, 10).
        /// </summary>
        public static Vector GetOffset(DragDeltaEventArgs e, double angleRadians)
        {
            var newX = e.HorizontalChange*Math.Cos(angleRadians) - e.VerticalChange*Math.Sin(angleRadians);
            var newY = e.VerticalChange*Math.Cos(angleRadians) + e.HorizontalChange*Math.Sin(angleRadians);

            return new Vector(newX, newY);
        }

        /// <summary>
        /// Removes only adorners of type T on the given element, and does nothing when the layer is
        /// null or GetAdorners returns null.
        /// </summary>
        public static void RemoveAdornersFromLayer<T>(AdornerLayer adornerLayer, UIElement adornedElement)
            where T : Adorner
        {
            if (adornerLayer == null) return;

            var currentAdorners = adornerLayer.GetAdorners(adornedElement);
            if (currentAdorners == null) return;

            foreach (var adorner in currentAdorners.OfType<T>())
                adornerLayer.Remove(adorner);
        }

        /// <summary>
        /// There is no null check here, so the layer must exist, unlike in RemoveAdornersFromLayer.
        /// </summary>
        public static void AddAdornerToLayer(AdornerLayer adornerLayer, Adorner adorner, int zOrder)
        {
            adornerLayer.Add(adorner);
        }
    }
}
