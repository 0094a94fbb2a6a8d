/*
 * A search panel row that references another search set chosen from a list of options. Validation
 * checks in order that an option is selected, that its id is not empty, and that the solver can
 * resolve the reference against the root search set. The resulting message is stored and shown
 * through GetErrors for SelectedOption. The parent group is told only when validity flips.
 */
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.BimViewer.Properties;
using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.ViewModels
{
  internal class SearchSetReferenceViewModel : SearchPanelReferenceItemBase
  {
    private readonly ISearchSetReferencesSolver _searchSetReferencesSolver;

    private string _errorMessage = null;

    public SearchSetReferenceViewModel(GroupViewModel parent, ObservableCollection<ComboboxOption<Guid>> options, ISearchSetReferencesSolver searchSetReferencesSolver)
      : base(parent, options, SearchSetItemType.SearchSetReference)
    {
      _searchSetReferencesSolver = searchSetReferencesSolver;
    }

    public SearchSetReferenceExpressionState GetExpressionState()
    {
      var sequenceNumber = ParentGroup.Items.IndexOf(this); // порядковый номер от начала строки
      return new SearchSetReferenceExpressionState
      {
        Value = SelectedOption?.Value ?? Guid.Empty,
        Name = SelectedOption?.DisplayName,
        SequenceNumber = sequenceNumber
      };
    }

    protected override void ValidateExpression()
    {
      var oldValidState = IsValid;
      IsValid = IsValidExpression(out _errorMessage);
      if (oldValidState != IsValid)
      {
        ParentGroup.OnExpressionValidationValueChanged();
      }

      InvokeErrorsChanged(nameof(SelectedOption));
    }

    private bool IsValidExpression(out string errorMessage)
    {
      // With no selection the row is invalid but has no message, so no error text is shown.
      if (SelectedOption == null)
      {
        errorMessage = null;
        return false;
      }

      if (SelectedOption != null && SelectedOption.Value == Guid.Empty)
      {
        errorMessage = Resources.EmptyValueErrorMessage;
        return false;
      }

      var state = GetExpressionState();
      // The root id falls back to Guid.Empty when the group or panel is missing, and only this
      // single reference state is passed, with no execution queue.
      if (!_searchSetReferencesSolver.TryResolveReferences(ParentGroup?.SearchPanelViewModel?.RootSearchSetId ?? Guid.Empty, new[] { state },
            referencesExecutionQueue: null, out var resolveReferencesErrorType, out var referenceWithErrorState))
      {
        errorMessage = SearchSetUiHelper.GetResolveReferencesErrorMessage(resolveReferencesErrorType, referenceWithErrorState);
        return false;
      }

      errorMessage = null;
      return true;
    }

    /// <summary>
    /// Only SelectedOption reports an error, and it yields the stored message even when that
    /// message is null.
    /// </summary>
    public override IEnumerable GetErrors(string propertyName)
    {
      if (propertyName == nameof(SelectedOption))
      {
        yield return _errorMessage;
      }
    }
  }
}
