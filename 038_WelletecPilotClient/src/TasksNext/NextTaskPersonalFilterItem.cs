/*
 * Personal-kind task filter whose caption is chosen by the caller; like the custom filter it
 * builds its search text with values expanded, and it also stores the task filter controller and
 * dialog service it receives.
 */
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.Client.TasksNext
{
    public class NextTaskPersonalFilterItem
        : NextTaskFilterItemBase
    {
        private readonly ITaskFilterController _controller;
        private readonly IDialogService _dialogService;

        public NextTaskPersonalFilterItem(
            string caption,
            ISearchExpression searchExpression,
            ITaskFilterController controller,
            IDialogService dialogService,
            IContextWrapper context)
            : base(caption, FilterItemKind.Personal, searchExpression, context, dialogService)
        {
            _controller = controller;
            _dialogService = dialogService;
        }

        public override string SearchString
        {
            get
            {
                // Rebuilt from the current SearchExpression on each read, so assigning that
                // property changes the result.
                return _searchExpressionContext.GetSearchRequest(SearchExpression, expandValue: true);
            }
        }

        /// <summary>
        /// Returns the caption, the same text the base ToString gives.
        /// </summary>
        public override string ToString()
        {
            return _caption;
        }

        public void Invalidate()
        {
        }
    }
}
