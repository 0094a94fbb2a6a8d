using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// Image that only stores a Brush. Any tinting comes from a style or template that reads it.
    /// </summary>
    public class ColoredImage : Image
    {
        // Using a DependencyProperty as the backing store for Brush.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty BrushProperty =
            DependencyProperty.Register("Brush", typeof(Brush), typeof(ColoredImage));

        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }
    }
}
