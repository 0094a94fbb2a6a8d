namespace Welletec.Pilot.XpsRender.Adorners
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// Shared adorner arithmetic and adorner-layer bookkeeping: scale factors from a size change,
    /// rotating a drag delta into an element's frame, and removing adorners by type.
    /// </summary>
    public static class AdornerHelper
    {
        /// <summary>
        /// Only the axes that actually changed are rescaled. For example, a width going to 300 on a
        /// 150-wide element sets ScaleX to 2 and leaves ScaleY as it was.
        /// </summary>
        public static void UpdateScaleTransform(SizeChangedEventArgs e, Size adornedElementSize, ScaleTransform transform)
        {
            if (e.WidthChanged)
            {
                transform.ScaleX = e.NewSize.Width / adornedElementSize.Width;
            }

            if (e.HeightChanged)
            {
                transform.ScaleY = e.NewSize.Height / adornedElementSize.Height;
            }
        }

        public static void UpdateScaleTransform(Size newSize, Size adornedElementSize, ScaleTransform transform)
        {
            transform.ScaleX = newSize.Width / adornedElementSize.Width;
            transform.ScaleY = newSize.Height / adornedElementSize.Height;
        }

        /// <summary>
        /// Rotates the drag delta by the given angle. At π/2, a drag of (10, 0) becomes (0, 10), so
        /// a rotated element moves along its own axes.
        /// </summary>
        public static Vector GetOffset(DragDeltaEventArgs e, double angleRadians)
        {
            var offsetX = e.HorizontalChange * Math.Cos(angleRadians) -
                      e.VerticalChange * Math.Sin(angleRadians);
            var offsetY = e.VerticalChange * Math.Cos(angleRadians) +
                          e.HorizontalChange * Math.Sin(angleRadians);

            return new Vector(offsetX, offsetY);
        }

        /// <summary>
        /// A null layer, or an element with no adorners, is a no-op. Only adorners of type T are
        /// removed; other adorners on the same element stay.
        /// </summary>
        public static void RemoveAdornersFromLayer<T>(AdornerLayer adornerLayer, UIElement adornedElement)
            where T : Adorner
        {
            if (adornerLayer == null)
            {
                return;
            }

            var existingAdorners = adornerLayer.GetAdorners(adornedElement);
            if (existingAdorners == null)
            {
                return;
            }

            foreach (var adorner in existingAdorners.OfType<T>())
            {
                adornerLayer.Remove(adorner);
            }
        }

        public static void AddAdornerToLayer(this AdornerLayer adornerLayer, Adorner adorner, int zOrder)
        {
            adornerLayer.Add(adorner);
        }
    }
}
