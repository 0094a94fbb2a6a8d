/*
 * Pairs a filter caption with a search expression and turns that expression into object filter
 * criteria through a filtration context the item creates for itself.
 */
using System.Collections.Generic;
using Welletec.Pilot.Client.Controls.ListView.Filters;
using Welletec.Pilot.Client.DocumentExplorer;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Tools.ObjectFilters;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.Client.DocumentFilters
{
    public class DocumentFilterItem : IObjectFilterItem
    {
        private readonly DocumentFiltrationSearchExpressionContext _documentFiltrationSearchExpressionContext;

        public DocumentFilterItem(string caption, ISearchExpression searchExpression, IContextWrapper context, IDialogService dialogService)
        {
            Caption = caption;
            SearchExpression = searchExpression;
            _documentFiltrationSearchExpressionContext = new DocumentFiltrationSearchExpressionContext(context, dialogService);
        }

        public string Caption { get; }

        public ISearchExpression SearchExpression { get; set; }

        /// <summary>
        /// Computed from the current SearchExpression on every read, so assigning a new expression
        /// changes the criteria without rebuilding the item.
        /// </summary>
        public IEnumerable<IObjectFilterCriterion> Criteria => _documentFiltrationSearchExpressionContext.GetFilterCriteria(SearchExpression);
    }
}
