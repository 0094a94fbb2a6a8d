/*
 * Acts as the root node of the recycle-bin list. When its children are shown, it starts a search
 * built from an empty expression, and when they are hidden, it stops that search. The injected
 * RecycleBinSearchExpressionContext turns the parsed expression into the search request.
 * GetSearchDefinition turns the base class's search parameters into a DSearchDefinition that
 * searches by title and object type.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;
using Welletec.Pilot.Client.Dialogs.RecycleBin.Search;
using Welletec.Pilot.ClientCore.Search;

namespace Welletec.Pilot.Client.Dialogs.RecycleBin
{
    internal class PilotStorageRecycleBinRootNodeViewModel : Welletec.Pilot.Client.Controls.RecycleBinViewModel
    {
        /// <summary>
        /// Turns the empty expression into a request each time the node is expanded.
        /// </summary>
        private RecycleBinSearchExpressionContext _recycleBinSearchExpressionContext;
        public PilotStorageRecycleBinRootNodeViewModel(
            IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties,
            INodeSortingService nodeSortingStateService,
            RecycleBinSearchExpressionContext recycleBinSearchExpressionContext)
            : base(viewModelContext, nodeFactory, behaviorFactory, viewProperties, nodeSortingStateService)
        {
            _recycleBinSearchExpressionContext = recycleBinSearchExpressionContext;
        }

        public override bool IsRoot => true;

        protected override void OnShowChildrenChanged()
        {
            if (ShowChildren)
            {
                // Parsing an empty string gives an expression with no user terms, so what the
                // first search returns is decided by the recycle-bin expression context alone.
                var ex = new SearchExpressionFactory().Parse(string.Empty, _recycleBinSearchExpressionContext);
                RestartSearch(_recycleBinSearchExpressionContext.GetSearchRequest(ex), false, false);
            }
            else
            {
                // KeepSearchRequestWhenClosed decides whether the last request survives the close.
                StopSearch(KeepSearchRequestWhenClosed);
            }
        }

        protected override DSearchDefinition GetSearchDefinition(string searchString,
            List<string> contextSearchStrings,
            string typeFilter,
            int maxResultsCount,
            bool isContextSearch,
            IReadOnlyList<SortCriterion> sortCriteria)
        {
            List<DSortDefinition> sortDefinitions;
            // With no sort criteria, results fall back to a single sort on SearchSortFieldName in
            // SearchSortDirection. Otherwise each criterion is converted in order, so an empty
            // list yields no sort definitions at all.
            if (sortCriteria == null)
            {
                sortDefinitions = new List<DSortDefinition>
                {
                    new DSortDefinition()
                    {
                        FieldName = SearchSortFieldName,
                        Ascending = SearchSortDirection
                    }
                };
            }
            else
            {
                sortDefinitions = sortCriteria.Select(x => SortCriteriaConverter.ToSortDefinition(x)).ToList();
            }
            var sortModels = sortDefinitions;

            // Each call gets a fresh Guid, so two definitions built from the same arguments still
            // differ in identity.
            return new DSearchDefinition(
                System.Guid.NewGuid(),
                new DSearchRequest(
                    searchString,
                    SearchKind.ByTitleObjectType,
                    maxResultsCount,
                    sortModels,
                    contextSearchStrings,
                    typeFilter));
        }
    }
}
