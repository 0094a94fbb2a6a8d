/*
 * An Image that holds a SolidColorBrush and a Geometry as dependency properties for styles and
 * bindings. It adds no drawing or behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.Theme.Controls
{
    public class ScrollBarLineButtonGlyph : Image
    {
        public SolidColorBrush GlyphBrush
        {
            get { return (SolidColorBrush)GetValue(GlyphBrushProperty); }
            set { SetValue(GlyphBrushProperty, value); }
        }

        public Geometry Geometry
        {
            get { return (Geometry)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so GlyphBrush and Geometry both default to null.
        /// </summary>
        public static readonly DependencyProperty GlyphBrushProperty =
            DependencyProperty.Register("GlyphBrush", typeof(SolidColorBrush), typeof(ScrollBarLineButtonGlyph));


        public static readonly DependencyProperty GeometryProperty =
            DependencyProperty.Register("Geometry", typeof(Geometry), typeof(ScrollBarLineButtonGlyph));

    }
}
