/*
 * Adapts the generic object list viewer to the recycle bin. Both parsing of search text and
 * building of search requests are routed to the search expression context of the
 * RecycleBinFilesListViewModel it wraps.
 */
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;

namespace Welletec.Pilot.Client.Dialogs.RecycleBin
{
    internal class RecycleBinObjectListViewerViewModel : ObjectListViewerViewModel
    {
        /// <summary>
        /// Typed reference to the list model, needed because SearchExpressionContext is reached
        /// through RecycleBinFilesListViewModel.
        /// </summary>
        private readonly RecycleBinFilesListViewModel _objectsListViewModel;

        public RecycleBinObjectListViewerViewModel(
            RecycleBinFilesListViewModel objectsListViewModel,
            IEventAggregator eventAggregator,
            IContextWrapper contextWrapper,
            IConnectionListener connectionListener,
            IViewModelFactory viewModelFactory,
            IDialogService dialogService)
            : base(objectsListViewModel, eventAggregator, contextWrapper, connectionListener, viewModelFactory, dialogService)
        {
            _objectsListViewModel = objectsListViewModel;
        }

        public override ISearchExpressionContext SearchExpressionConverter
        {
            get { return _objectsListViewModel.SearchExpressionContext; }
        }

        /// <summary>
        /// This method and SearchExpressionConverter read the same context, so the parsed
        /// expression and the request it becomes follow one grammar.
        /// </summary>
        protected override SearchRequest GetSearchRequest(ISearchExpression expression)
        {
            return _objectsListViewModel.SearchExpressionContext.GetSearchRequest(expression);
        }

        /// <summary>
        /// Permits a search with an empty expression, the same kind of search the root node starts
        /// on its own when expanded.
        /// </summary>
        protected override bool AllowEmptySearch => true;
    }
}
