/*
 * Helpers for list column sorting: pick the up or down arrow icon for a direction, and flip a
 * direction.
 */
using System.ComponentModel;
using System.Windows.Media;
using Welletec.Pilot.Theme;

namespace Welletec.Pilot.XpsRender.Converters
{
    public class Sorting
    {
        internal static ImageSource GetSortIcon(ListSortDirection direction)
        {
            // Ascending shows the up arrow; any other value shows the down arrow.
            return direction == ListSortDirection.Ascending
                ? Icons.Instance.UpArrowIcon
                : Icons.Instance.DownArrowIcon;
        }

        internal static ListSortDirection InvertSortDirection(ListSortDirection direction)
        {
            return direction == ListSortDirection.Ascending
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;
        }
    }
}
