/*
 * An Image subclass that only adds GlyphBrush and Geometry dependency properties for styles and
 * templates to bind to; it has no logic of its own.
 */
using System.Windows;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class ScrollBarLineButtonGlyph : System.Windows.Controls.Image
    {
        /// <summary>
        /// These are ordinary properties registered without metadata, so both default to null and
        /// have no change callbacks.
        /// </summary>
        public static readonly DependencyProperty GlyphBrushProperty = DependencyProperty.Register("GlyphBrush", typeof(SolidColorBrush), typeof(ScrollBarLineButtonGlyph));
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(Geometry), typeof(ScrollBarLineButtonGlyph));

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
    }
}
