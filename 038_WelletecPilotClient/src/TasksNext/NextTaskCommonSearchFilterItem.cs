/*
 * Common-kind task filter whose caption is chosen by the caller; its search text is rebuilt from
 * SearchExpression on each read.
 */
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.Client.TasksNext
{
    public class NextTaskCommonSearchFilterItem
        : NextTaskFilterItemBase
    {
        public NextTaskCommonSearchFilterItem(
            string caption,
            ISearchExpression searchExpression,
            IContextWrapper context,
            IDialogService dialogService)
            : base(caption, FilterItemKind.Common, searchExpression, context, dialogService)
        {
        }

        public override string SearchString
        {
            get
            {
                // Values are left unexpanded, unlike the custom and personal filters, which pass
                // expandValue true.
                return _searchExpressionContext.GetSearchRequest(SearchExpression, expandValue: false);
            }
        }
    }
}
