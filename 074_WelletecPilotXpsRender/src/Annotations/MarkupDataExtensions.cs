using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Markups;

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
        /// Sets the markup's place on its page, in page units, as GetPosition reads it.
        /// </summary>
        public static void SetPosition(this AnnotationContainer container, Point position)
        {
            container.PositionX = position.X;
            container.PositionY = position.Y;
        }

        /// <summary>
        /// Stores the path in the path markup GetGeometry parses; null clears it.
        /// </summary>
        public static void SetGeometry(this PencilData data, Geometry geometry)
        {
            data.Geometry = geometry == null
                ? null
                : PathGeometry.CreateFromGeometry(geometry).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Stores the colour as #AARRGGBB, as GetGeometry reads it.
        /// </summary>
        public static void SetColor(this PencilData data, Color color)
        {
            data.Color = color.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A point note (the Text subtype, an icon at one point) rather than a shape with bounds.
        /// </summary>
        public static bool IsMarkupForPoint(this MarkupSubtype subtype)
        {
            return subtype == MarkupSubtype.Text;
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
