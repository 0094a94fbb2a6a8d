/*
 * A WPF element whose only added member is an integer dependency property, Value, defaulting to 0,
 * so code or markup can set or bind it.
 */
using System.Windows;

namespace Welletec.Pilot.XpsRender.Printer
{
    public class PageCountContainer : FrameworkElement
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int), typeof(PageCountContainer), new UIPropertyMetadata(0));

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
