/*
 * Turns a bound tree-node collection into a new observable collection that holds only the nodes
 * ObjectsListViewModel.CanNavigateToItemCore accepts. The result is a snapshot copy, so later
 * changes to the source do not appear in it.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls
{
    public class FilterEmptyNodesConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A direct cast throws on a non-null value of another type, so only a null value
            // reaches the early return and yields null.
            var source = (ITreeNodesCollection<INodeViewModel>)value;
            if (source == null)
            {
                return null;
            }

            return new ObservableCollection<INodeViewModel>(source.Where(x => ObjectsListViewModel.CanNavigateToItemCore(x)));
        }
    }
}
