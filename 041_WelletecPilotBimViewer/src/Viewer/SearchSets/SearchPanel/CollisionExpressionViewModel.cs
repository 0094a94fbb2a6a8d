/*
 * Backs one collision-journal condition in the search panel. Every selection change validates the
 * chosen option's Guid, and GetExpressionState turns the selection into a serializable state with
 * a fixed Equal operator and the item's position in its parent group.
 */
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimViewer.Properties;
using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel
{
    public class CollisionExpressionViewModel : SearchPanelReferenceItemBase
    {
        private const SearchSetEqualityOperator DEFAULT_EQUALITY_OPERATOR = SearchSetEqualityOperator.Equal;

        private string _errorMessage;

        public CollisionExpressionViewModel(GroupViewModel parent, ObservableCollection<ComboboxOption<Guid>> options)
            : base(parent, options, SearchSetItemType.CollisionExpression)
        {
        }

        public CollisionSearchSetExpressionState GetExpressionState()
        {
            return new CollisionSearchSetExpressionState
            {
                EqualityOperator = DEFAULT_EQUALITY_OPERATOR,
                Value = SelectedOption?.Value ?? Guid.Empty,
                SequenceNumber = ParentGroup?.Items.IndexOf(this) ?? 0
            };
        }

        protected override void ValidateExpression()
        {
            bool wasValid = IsValid;
            // The out parameter writes the new message into the field before errors are announced
            // below, so GetErrors reports the current result.
            IsValid = IsValidExpression(out _errorMessage);
            // The parent group is told only when validity flips, for example from invalid to
            // valid, and not on every revalidation.
            if (wasValid != IsValid)
                ParentGroup.OnExpressionValidationValueChanged();

            InvokeErrorsChanged(nameof(SelectedOption));
        }

        private bool IsValidExpression(out string errorMessage)
        {
            errorMessage = null;

            // A null selection is invalid but leaves the message null.
            if (SelectedOption != null)
            {
                if (!string.IsNullOrEmpty($"{SelectedOption.Value}"))
                    return true;

                errorMessage = Resources.EmptyValueErrorMessage;
            }

            return false;
        }

        public override IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == nameof(SelectedOption))
                yield return _errorMessage;
        }
    }
}
