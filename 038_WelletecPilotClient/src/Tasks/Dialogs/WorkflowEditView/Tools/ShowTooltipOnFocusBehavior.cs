/*
 * Attached property whose change callback opens an element's tooltip at once. It acts on every
 * value change, to true or to false, but only when the element's ToolTip is an actual ToolTip
 * object; plain text or other content is left closed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Tools
{
    class ShowTooltipOnFocusBehavior
    {
        public static readonly DependencyProperty EnableProperty = DependencyProperty.RegisterAttached(nameof(Enable), typeof(bool), typeof(ShowTooltipOnFocusBehavior), new PropertyMetadata(false, Enable));
        public static void SetEnable(UIElement element, bool value)
        {
            element.SetValue(EnableProperty, value);
        }

        public static bool GetEnable(UIElement element)
        {
            return (bool)element.GetValue(EnableProperty);
        }

        static void Enable(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(((FrameworkElement)sender).ToolTip is ToolTip toolTip))
                return;

            toolTip.IsOpen = true;
        }
    }
}
