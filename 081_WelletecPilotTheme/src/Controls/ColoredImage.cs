/*
 * Extends the WPF Image with a Brush dependency property, which styles, bindings and templates can
 * set or read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.Theme.Controls
{
    public class ColoredImage : Image
    {
        /// <summary>
        /// It is registered without metadata, so it defaults to null and raises no change callback.
        /// </summary>
        public static readonly DependencyProperty BrushProperty =
           DependencyProperty.Register("Brush", typeof(Brush), typeof(ColoredImage));

        public Brush Brush
        {
            get => (Brush)GetValue(BrushProperty);
            set => SetValue(BrushProperty, value);
        }
    }
}
