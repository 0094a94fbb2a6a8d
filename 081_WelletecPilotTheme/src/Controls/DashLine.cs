/*
 * Defines a lookless WPF control that exposes two bindable values, arbitrary content and a dash
 * pattern, for its default style to render; it has no drawing code of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.Theme.Controls
{
    public class DashLine : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(DashLine), new PropertyMetadata(null));

        public static readonly DependencyProperty StrokeDashArrayProperty =
            DependencyProperty.Register("StrokeDashArray", typeof(DoubleCollection), typeof(DashLine), new PropertyMetadata(null));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DoubleCollection StrokeDashArray
        {
            get { return (DoubleCollection)GetValue(StrokeDashArrayProperty); }
            set { SetValue(StrokeDashArrayProperty, value); }
        }

        /// <summary>
        /// Points the default style key at DashLine, so WPF applies the style defined for this type
        /// instead of the one for Control.
        /// </summary>
        static DashLine()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DashLine), new FrameworkPropertyMetadata(typeof(DashLine)));
        }
    }
}
