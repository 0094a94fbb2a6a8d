using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Welletec.Pilot.Theme.Tools
{
    public static class ListBoxSelector
    {
        /// <summary>
        /// A click that hits no item of the list (nor its scroll bars) clears the selection.
        /// </summary>
        public static void ValidateClickTarget(ListBox listBox, MouseButtonEventArgs e)
        {
            var current = e.OriginalSource as DependencyObject;
            while (current != null && current != listBox)
            {
                if (current is ListBoxItem || current is ScrollBar)
                {
                    return;
                }
                current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
            }
            listBox.UnselectAll();
        }
    }
}
