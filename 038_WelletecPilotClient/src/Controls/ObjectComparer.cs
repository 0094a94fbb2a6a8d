using System;
using System.Collections.Generic;
using System.ComponentModel;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// Orders loaded objects as the tree orders their nodes under a parent (NodeViewModelComparer):
    /// by the property the parent's sort state names (title, creation or change date, author) in
    /// its direction, equal values by title; with no sort state, by title ascending.
    /// </summary>
    public class ObjectComparer : IComparer<IObject>
    {
        private readonly SortStateS _sortState;

        public ObjectComparer(SortStateS sortState)
        {
            _sortState = sortState;
        }

        public int Compare(IObject x, IObject y)
        {
            if (ReferenceEquals(x, y))
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            var propertyName = _sortState?.PropertyName ?? nameof(IObject.Title);
            var result = CompareByProperty(x, y, propertyName);
            if (result == 0 && propertyName != nameof(IObject.Title))
                result = NaturalSortComparer.CompareNatural(x.Title, y.Title);
            return _sortState?.SortDirection == ListSortDirection.Descending ? -result : result;
        }

        private static int CompareByProperty(IObject x, IObject y, string propertyName)
        {
            switch (propertyName)
            {
                case nameof(IObject.Created):
                    return x.Created.CompareTo(y.Created);
                case nameof(IObject.ModifiedDate):
                    return x.ModifiedDate.CompareTo(y.ModifiedDate);
                case "Author":
                    return NaturalSortComparer.CompareNatural(x.Creator?.ActualName(), y.Creator?.ActualName());
                default:
                    return NaturalSortComparer.CompareNatural(x.Title, y.Title);
            }
        }
    }
}
