using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// Orders search results by one sort criterion of the search expression: the object's
    /// creation, change or deletion date, or an attribute read as the criterion's value type
    /// (user states by their title). Nodes without an object or value come first when
    /// ascending; descending reverses the order.
    /// </summary>
    public class SortCriterionComparer : IComparer<NodeViewModel>
    {
        private readonly SortCriterion _criterion;
        private readonly Func<IReadOnlyDictionary<Guid, INUserState>> _getUserStates;

        public SortCriterionComparer(SortCriterion criterion, Func<IReadOnlyDictionary<Guid, INUserState>> getUserStates)
        {
            _criterion = criterion;
            _getUserStates = getUserStates;
        }

        public int Compare(NodeViewModel x, NodeViewModel y)
        {
            if (ReferenceEquals(x, y))
                return 0;
            var result = CompareValues(x as IObjectNodeViewModel, y as IObjectNodeViewModel);
            return _criterion.Ascending ? result : -result;
        }

        private int CompareValues(IObjectNodeViewModel x, IObjectNodeViewModel y)
        {
            if (x == null || y == null)
                return x == null ? (y == null ? 0 : -1) : 1;

            switch (_criterion.SortFieldSource)
            {
                case SortFieldSource.DateCreated:
                    return x.Created.CompareTo(y.Created);
                case SortFieldSource.DateModified:
                    return x.ModifiedDate.CompareTo(y.ModifiedDate);
                case SortFieldSource.DateDeleted:
                    return Nullable.Compare(x.DeleteDate, y.DeleteDate);
                default:
                    return CompareAttribute(GetValue(x), GetValue(y));
            }
        }

        private DValue GetValue(IObjectNodeViewModel node)
        {
            var attributes = node.StorageItem?.Attributes;
            return attributes != null && _criterion.FieldName != null && attributes.TryGetValue(_criterion.FieldName, out var value)
                ? value
                : null;
        }

        private int CompareAttribute(DValue x, DValue y)
        {
            if (x == null || y == null)
                return x == null ? (y == null ? 0 : -1) : 1;

            switch (_criterion.SortFieldType)
            {
                case SortFieldType.Integer:
                case SortFieldType.OrgUnit:
                case SortFieldType.Boolean:
                    return Nullable.Compare(x.IntValue, y.IntValue);
                case SortFieldType.Double:
                    return Nullable.Compare(x.DoubleValue, y.DoubleValue);
                case SortFieldType.Decimal:
                    return Nullable.Compare(x.DecimalValue, y.DecimalValue);
                case SortFieldType.DateTime:
                    return Nullable.Compare(x.DateValue, y.DateValue);
                case SortFieldType.UserState:
                    return NaturalSortComparer.CompareNatural(GetUserStateTitle(x.GuidValue), GetUserStateTitle(y.GuidValue));
                default:
                    return NaturalSortComparer.CompareNatural(x.StrValue, y.StrValue);
            }
        }

        private string GetUserStateTitle(Guid? id)
        {
            if (id == null)
                return null;
            var states = _getUserStates();
            return states != null && states.TryGetValue(id.Value, out var state) ? state.Title : null;
        }
    }
}
