using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// Button that only carries a Stroke brush. Its look, including where Stroke is drawn, comes
    /// from a style or template.
    /// </summary>
    public class ImageButton : Button
    {
        // Using a DependencyProperty as the backing store for Stroke.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(ImageButton));

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }
    }
}
