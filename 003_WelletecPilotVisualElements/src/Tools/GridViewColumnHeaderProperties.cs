/*
 * Attached nullable ListSortDirection that records a sort direction on an element. It defaults to
 * null because the registration gives no metadata.
 */
using System.ComponentModel;
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static class GridViewColumnHeaderProperties
    {
        public static readonly DependencyProperty SortDirectionProperty =
            DependencyProperty.RegisterAttached("SortDirection",
                typeof(ListSortDirection?), typeof(GridViewColumnHeaderProperties));

        public static ListSortDirection? GetSortDirection(DependencyObject obj)
        {
            return (ListSortDirection?)obj.GetValue(SortDirectionProperty);
        }

        /// <summary>
        /// Accepts any DependencyObject, and null clears the direction back to the default.
        /// </summary>
        public static void SetSortDirection(DependencyObject obj, ListSortDirection? value)
        {
            obj.SetValue(SortDirectionProperty, value);
        }
    }
}
