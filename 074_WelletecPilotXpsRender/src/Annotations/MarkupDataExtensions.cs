using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.Annotations
{
    /// <summary>
    /// Reads the place and the drawn path of a stored markup, as the adorners and the XPS export
    /// show them.
    /// </summary>
    public static class MarkupDataExtensions
    {
        private static readonly Color DefaultPencilColor = Colors.Red;

        /// <summary>
        /// The markup's place on its page, in page units (1/96 inch, origin top-left).
        /// </summary>
        public static Point GetPosition(this AnnotationContainer container)
        {
            return new Point(container.PositionX, container.PositionY);
        }

        /// <summary>
        /// The red-pencil path: the stored geometry is in page units with the markup's offset
        /// already applied (the position is its bounds' top-left), so it is used as stored. A
        /// missing colour draws red. No data or no geometry gives null.
        /// </summary>
        public static Path GetGeometry(this PencilData data, Point position)
        {
            if (data == null || string.IsNullOrWhiteSpace(data.Geometry))
                return null;

            var color = DefaultPencilColor;
            if (!string.IsNullOrEmpty(data.Color))
            {
                try
                {
                    color = (Color)ColorConverter.ConvertFromString(data.Color);
                }
                catch (FormatException)
                {
                }
            }

            return new Path
            {
                Data = Geometry.Parse(data.Geometry),
                Stroke = new SolidColorBrush(color)
            };
        }
    }
}
