/*
 * A RepeatButton with one extra Geometry dependency property. It is registered without metadata,
 * so it defaults to null, and the class adds no behavior.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Welletec.Pilot.Theme.Controls
{
    public class ScrollBarRepeatButton : RepeatButton
    {

        public Geometry Geometry
        {
            get { return (Geometry)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        public static readonly DependencyProperty GeometryProperty =
            DependencyProperty.Register("Geometry", typeof(Geometry), typeof(ScrollBarRepeatButton));

    }
}
