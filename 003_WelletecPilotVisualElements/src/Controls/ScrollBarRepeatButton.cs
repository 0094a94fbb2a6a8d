/*
 * A RepeatButton that carries a Geometry dependency property, which defaults to null, for its
 * template to draw; it adds no behavior.
 */
using System.Windows;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class ScrollBarRepeatButton : System.Windows.Controls.Primitives.RepeatButton
    {
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(Geometry), typeof(ScrollBarRepeatButton));

        public Geometry Geometry
        {
            get { return (Geometry)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }
    }
}
