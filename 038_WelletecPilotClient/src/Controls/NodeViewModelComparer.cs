/*
 * Compares two node view models in up to three stages: kind rank, then the sort state's property,
 * then title as a tie-break. Compare handles nulls and the kind. CompareByProperty maps the known
 * property names to typed comparisons, and CompareByReflection reads any other property by name.
 * The comparer holds only the sort state and flag passed in, and it applies descending order by
 * negating the final result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Welletec.Pilot.Client.Controls.NavigationTreeView;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// Orders the children of a node: by kind first (saved searches, objects, "available for me",
    /// recycle bin, search results, as NodeViewModelTypeSort ranks them), then, when sorting is
    /// needed, by the property the sort state names (title, creation or change date, author,
    /// deletion, place in the favourites) in its direction; equal values go by title.
    /// </summary>
    public class NodeViewModelComparer : IComparer<NodeViewModel>
    {
        private readonly SortStateS _sortState;
        private readonly bool _isSortingNeeded;

        public NodeViewModelComparer(SortStateS sortState, bool isSortingNeeded)
        {
            _sortState = sortState;
            _isSortingNeeded = isSortingNeeded;
        }

        public int Compare(NodeViewModel x, NodeViewModel y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }
            // Null nodes go first. They are returned before the direction is applied, so they stay
            // first in descending order too.
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }

            // The kind decides before any property, whatever the direction.
            var byKind = NodeViewModelTypeSort.Get(x).CompareTo(NodeViewModelTypeSort.Get(y));
            // With sorting off or no sort state, nodes of the same kind compare equal, so their
            // order is left to the sort that uses this comparer.
            if (byKind != 0 || !_isSortingNeeded || _sortState == null)
            {
                return byKind;
            }

            // A sort state without a property name sorts by title.
            var propertyName = _sortState.PropertyName ?? nameof(NodeViewModel.Title);
            var result = CompareByProperty(x, y, propertyName);
            if (result == 0 && propertyName != nameof(NodeViewModel.Title))
            {
                result = NaturalSortComparer.CompareNatural(x.Title, y.Title);
            }
            // The negation covers the title tie-break as well. Equal dates with titles "a" and "b"
            // give a negative result, which descending turns positive, so "b" comes first.
            return _sortState.SortDirection == ListSortDirection.Descending ? -result : result;
        }

        private static int CompareByProperty(NodeViewModel x, NodeViewModel y, string propertyName)
        {
            // These are null for nodes that are not object nodes. Nullable.Compare ranks null
            // before any value, so such nodes, or ones with no date, come first in ascending
            // order.
            var xObject = x as IObjectNodeViewModel;
            var yObject = y as IObjectNodeViewModel;
            switch (propertyName)
            {
                case nameof(NodeViewModel.Title):
                    return NaturalSortComparer.CompareNatural(x.Title, y.Title);
                case nameof(IObjectNodeViewModel.Created):
                    return Nullable.Compare(xObject?.Created, yObject?.Created);
                case nameof(IObjectNodeViewModel.ModifiedDate):
                    return Nullable.Compare(xObject?.ModifiedDate, yObject?.ModifiedDate);
                case nameof(IObjectNodeViewModel.DeleteDate):
                    return Nullable.Compare(xObject?.DeleteDate, yObject?.DeleteDate);
                case nameof(IObjectNodeViewModel.Author):
                    return NaturalSortComparer.CompareNatural(xObject?.Author, yObject?.Author);
                case nameof(IObjectNodeViewModel.DeleteUserName):
                    return NaturalSortComparer.CompareNatural(xObject?.DeleteUserName, yObject?.DeleteUserName);
                case nameof(IFavoritesNodeViewModel.Index):
                    return Nullable.Compare((x as IFavoritesNodeViewModel)?.Index, (y as IFavoritesNodeViewModel)?.Index);
                default:
                    return CompareByReflection(x, y, propertyName);
            }
        }

        /// <summary>
        /// Any other property is read by name; values that cannot be compared count as equal.
        /// </summary>
        private static int CompareByReflection(NodeViewModel x, NodeViewModel y, string propertyName)
        {
            var xValue = x.GetType().GetProperty(propertyName)?.GetValue(x);
            var yValue = y.GetType().GetProperty(propertyName)?.GetValue(y);
            // When only one side is a string, the other side is passed as null.
            if (xValue is string || yValue is string)
            {
                return NaturalSortComparer.CompareNatural(xValue as string, yValue as string);
            }
            // Values of different runtime types, such as an int and a long, are not compared here
            // and fall through to the null checks below.
            if (xValue is IComparable xComparable && yValue != null && xValue.GetType() == yValue.GetType())
            {
                return xComparable.CompareTo(yValue);
            }
            if (xValue == null && yValue == null)
            {
                return 0;
            }
            return xValue == null ? -1 : (yValue == null ? 1 : 0);
        }
    }
}
