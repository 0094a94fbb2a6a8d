/*
 * An object node view model that reports sort property changes and exposes its node sort state. It
 * also accepts a direction and property name to sort by.
 */
using System.ComponentModel;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.ClientCore
{
    public interface ISortableObjectNodeViewModel : IObjectNodeViewModel, INotifySortPropertyChanged
    {
        NodeSortStateS SortState { get; }
        void SetSorting(ListSortDirection direction, string propertyName);
    }
}
