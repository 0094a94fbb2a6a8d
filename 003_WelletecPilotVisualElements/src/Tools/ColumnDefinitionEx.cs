/*
 * Grid column that can be hidden: while Visible is false its Width is coerced to zero, and turning
 * Visible back on restores whatever width was last set, since coercion leaves the set value
 * intact.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class ColumnDefinitionEx : ColumnDefinition
    {
        public static readonly DependencyProperty VisibleProperty;
        
        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        static ColumnDefinitionEx()
        {
            VisibleProperty = DependencyProperty.Register(nameof(Visible), typeof(bool), typeof(ColumnDefinitionEx),
                new PropertyMetadata(true, OnVisibleChanged));

            // Width is overridden only to attach the coercion callback; its default is one star.
            WidthProperty.OverrideMetadata(typeof(ColumnDefinitionEx),
                new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), null, CoerceWidth));
        }

        private static void OnVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Re-running coercion makes the actual width follow Visible at once instead of at the
            // next Width change.
            obj.CoerceValue(WidthProperty);
        }

        private static object CoerceWidth(DependencyObject obj, object nValue)
        {
            return ((ColumnDefinitionEx)obj).Visible ? nValue : new GridLength(0);
        }
    }
}
