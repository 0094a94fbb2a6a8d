/*
 * Base for search panel items that pick a Guid option from a shared list. Setting SelectedOption
 * raises change notification and then calls the subclass's validation.
 */
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using System;
using System.Collections.ObjectModel;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel
{
    public abstract class SearchPanelReferenceItemBase : SearchPanelItemBase
    {
        private ComboboxOption<Guid> _selectedOption;

        protected SearchPanelReferenceItemBase(
            GroupViewModel parent,
            ObservableCollection<ComboboxOption<Guid>> options,
            SearchSetItemType type)
            : base(parent, type)
        {
            this.Options = options;
        }

        public ObservableCollection<ComboboxOption<Guid>> Options { get; }

        public ComboboxOption<Guid> SelectedOption
        {
            get => _selectedOption;
            set
            {
                // Options are compared by Value, so choosing another option object with the same
                // Guid does nothing. Going from null to any option always proceeds.
                if (_selectedOption?.Value == value?.Value)
                    return;

                _selectedOption = value;
                NotifyOfPropertyChange(nameof(SelectedOption));
                ValidateExpression();
            }
        }

        protected abstract void ValidateExpression();
    }
}
