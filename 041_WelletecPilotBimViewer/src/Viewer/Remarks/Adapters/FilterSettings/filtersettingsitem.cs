/*
 * One editable filter entry: a name plus a search expression that is held in localized form. Every
 * change to the name or the expression makes the owning configuration save the whole list. Edit
 * mode is set by the owner from the current selection and is never stored.
 */
using Welletec.Pilot.BimViewer.Viewer.Remarks.Search;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters.FilterSettings
{
    internal class FilterSettingsItem : PropertyChangedBase
    {
        private readonly IFilterConfigurationViewModel _filterConfigurationViewModel;
        private bool _isInEditMode;
        private string _name;
        private ISearchExpression _searchExpression;

        public FilterSettingsItem(IFilterConfigurationViewModel filterConfigurationViewModel, IRemarksSearchExpressionContext searchExpressionContext, string name, string searchString)
        {
            _filterConfigurationViewModel = filterConfigurationViewModel;
            SearchExpressionContext = searchExpressionContext;

            _name = name;
            // The stored text is turned into a localized expression here, and the owner is not
            // saved during construction.
            _searchExpression = SearchExpressionContext.ToLocalizedExpression(searchString);
        }

        public IRemarksSearchExpressionContext SearchExpressionContext { get; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;

                NotifyOfPropertyChange(nameof(Name));
                // Each change re-serializes all items through the owner, not just this one.
                _filterConfigurationViewModel.SaveSettings();
            }
        }

        public ISearchExpression SearchExpression
        {
            get => _searchExpression;
            set
            {
                _searchExpression = value;
                
                NotifyOfPropertyChange(nameof(SearchExpression));
                // The new expression is saved only if it is valid; the owner skips invalid
                // expressions.
                _filterConfigurationViewModel.SaveSettings();
            }
        }

        public string SearchExpressionString => SearchExpression.ToString();

        public bool IsInEditMode
        {
            get => _isInEditMode;
            set
            {
                _isInEditMode = value;
                NotifyOfPropertyChange(nameof(IsInEditMode));
            }
        }


        /// <summary>
        /// Lets list controls and debugging show the filter's name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
