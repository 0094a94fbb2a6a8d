/*
 * Custom-kind task filter whose caption is fixed to the search-results resource string; its search
 * text is rebuilt from SearchExpression on each read, with values expanded.
 */
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.Client.TasksNext
{
    public class CustomSearchFilterItem
        : NextTaskFilterItemBase
    {
        public CustomSearchFilterItem(ISearchExpression searchExpression, IContextWrapper context, IDialogService dialogService)
            : base(Client.Properties.Resources.SearchResultsNode, FilterItemKind.Custom, searchExpression, context, dialogService)
        {
        }

        public override string SearchString
        {
            get
            {
                // Passes expandValue true, whereas the common filter passes false.
                return _searchExpressionContext.GetSearchRequest(SearchExpression, expandValue: true);
            }
        }
    }
}
