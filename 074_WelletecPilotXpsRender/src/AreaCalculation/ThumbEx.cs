using System.Windows;
using System.Windows.Controls.Primitives;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    /// <summary>
    /// A measuring point: a thumb that keeps its center in page units, so that lines bound to
    /// CenterX/CenterY follow it when it is dragged.
    /// </summary>
    public class ThumbEx : Thumb
    {
        public static readonly DependencyProperty CenterXProperty =
            DependencyProperty.Register(nameof(CenterX), typeof(double), typeof(ThumbEx), new PropertyMetadata(0.0));

        public static readonly DependencyProperty CenterYProperty =
            DependencyProperty.Register(nameof(CenterY), typeof(double), typeof(ThumbEx), new PropertyMetadata(0.0));

        public double CenterX
        {
            get => (double)GetValue(CenterXProperty);
            set => SetValue(CenterXProperty, value);
        }

        public double CenterY
        {
            get => (double)GetValue(CenterYProperty);
            set => SetValue(CenterYProperty, value);
        }
    }
}
