/*
 * Backs the smart folder card, which holds a title and a search-criteria text. The text and a
 * parsed search expression are kept in sync: setting one rebuilds the other through
 * SearchExpressionContext. Initialize must run first. It records the starting title and criteria,
 * and IsDirty compares against them. Every change recomputes IsValid, which raises IsValidChanged
 * so the owning dialogs can refresh their commands.
 */
using System;
using Welletec.Pilot.Client.Controls.Search;
using Welletec.Pilot.ClientCore.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Search
{
    internal class SmartFolderCardViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Raised on every IsValid assignment, even if the value did not change.
        /// </summary>
        public event EventHandler IsValidChanged;

        private readonly SearchExpressionContext _searchExpressionContext;
        private readonly ISearchExpressionFactory _searchExpressionFactory;
        private ISearchExpression _searchExpression;
        private string _searchCriteria;
        private string _searchCriteriaOld;
        private string _title;
        private string _titleOld;
        private bool _isValid;
        private string _createdBy;
        private bool _isReadOnly;

        public SmartFolderCardViewModel(IContextWrapper context, IDialogService dialogService)
        {
            _searchExpressionContext = new SearchExpressionContext(context, dialogService);
            _searchExpressionFactory = _searchExpressionContext.SearchExpressionFactory;
        }

        public void Initialize(string title, string searchCriteria, bool isContext, string name, DateTime created)
        {
            // Criteria lacking a context token get one added in front. Null criteria are left as
            // is, and IsContext then reads them as current-folder scope.
            if (searchCriteria != null && !searchCriteria.Contains(SearchTokenAliases.ContextSearchAlias))
            {
                searchCriteria = AppendWithSearchContext(searchCriteria, isContext);
            }

            // The same values become the baseline, so IsDirty is false right after Initialize.
            _searchCriteriaOld = SearchCriteria = searchCriteria;
            _titleOld = _title = title;

            // A creator line is shown only when a name or a real creation time is given.
            // DateTime.MinValue means no time is known.
            if (name != null || created != DateTime.MinValue)
                CreatedBy = string.Format(Resources.ObjectCreatorFormatString, name, created.ToLocalTime().ToString("g"));
        }

        /// <summary>
        /// Builds the context token, then a scope alias, a space, and the criteria. For example,
        /// with isContext false and criteria "x", the result is the context alias, then the
        /// entire-database alias, then " x".
        /// </summary>
        public static string AppendWithSearchContext(string searchCriteria, bool isContext)
        {
            return SearchTokenAliases.ContextSearchAlias +
                   (isContext ? SearchContextItemAliases.CurrentFolder : SearchContextItemAliases.EntireDatabase) +
                   " " + searchCriteria;
        }

        public SearchExpressionContext SearchExpressionContext
        {
            get { return _searchExpressionContext; }
        }

        public ISearchExpressionFactory SearchExpressionFactory
        {
            get { return _searchExpressionFactory; }
        }

        public string SearchCriteria
        {
            get { return _searchCriteria; }
            set
            {
                // The text is stored before parsing, so validity is first computed against the
                // previous expression and is recomputed after the new one is set.
                UpdateSearchCriteria(value);

                UpdateSearchExpression(_searchExpressionContext.ToLocalizedExpression(_searchCriteria,
                    _searchExpressionFactory));
                InvalidateIsValid();
            }
        }

        public ISearchExpression SearchExpression
        {
            get { return _searchExpression; }
            // Stores the expression, then writes its invariant text back into the criteria. That
            // also recomputes IsValid against the new expression.
            set
            {
                UpdateSearchExpression(value);

                UpdateSearchCriteria(_searchExpressionContext.ToInvariantExpressionString(_searchExpression));
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyOfPropertyChange("Title");
                InvalidateIsValid();
            }
        }

        /// <summary>
        /// Only an explicit entire-database token makes this false; any other criteria, or null,
        /// count as current-folder scope.
        /// </summary>
        public bool IsContext
        {
            get
            {
                return SearchCriteria == null ||
                       !SearchCriteria.Contains(SearchTokenAliases.ContextSearchAlias +
                                                SearchContextItemAliases.EntireDatabase);
            }
        }

        /// <summary>
        /// Plain string comparison against the Initialize baseline: typing a change and then
        /// undoing it makes IsDirty false again.
        /// </summary>
        public bool IsDirty
        {
            get { return _title != _titleOld || _searchCriteria != _searchCriteriaOld; }
        }

        public bool IsValid
        {
            get { return _isValid; }
            private set
            {
                _isValid = value;
                NotifyOfPropertyChange("IsValid");
                IsValidChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string CreatedBy
        {
            get { return _createdBy; }
            set { _createdBy = value; NotifyOfPropertyChange("CreatedBy"); }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                NotifyOfPropertyChange(nameof(IsReadOnly));
            }
        }

        private void InvalidateIsValid()
        {
            // All four must hold: an expression exists, the expression is valid, the criteria text
            // is non-empty, and the title is non-empty. A null title, as set by the create dialog,
            // keeps the card invalid.
            IsValid = SearchExpression != null
                      && SearchExpression.IsValid
                      && !string.IsNullOrEmpty(SearchCriteria)
                      && !string.IsNullOrEmpty(Title);
        }

        private void UpdateSearchCriteria(string newValue)
        {
            _searchCriteria = newValue;
            NotifyOfPropertyChange("SearchCriteria");
            InvalidateIsValid();
        }

        private void UpdateSearchExpression(ISearchExpression newValue)
        {
            _searchExpression = newValue;
            NotifyOfPropertyChange("SearchExpression");
        }
    }
}
