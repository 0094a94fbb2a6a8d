using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// The objects view shown as a tree under one root object (the reference and element book
    /// dialogs): the checked object nodes, the ids checked when the view opened, and a search
    /// within the root whose results take the tree's place.
    /// </summary>
    public class ObjectsTreeViewModel : ObjectsViewModel
    {
        private readonly Guid _rootId;
        private SearchResultsTreeViewModel _searchResults;

        /// <summary>
        /// The object ids checked when the view opened (SetCheckedNodes); never null.
        /// </summary>
        protected List<Guid> _initialCheckedNodes = new List<Guid>();

        public ObjectsTreeViewModel(Guid rootId, IViewModelContext viewModelContext, ObjectsViewProperties viewProperties, INodeViewModelFactory nodeFactory)
            : base(rootId, viewModelContext, nodeFactory, viewProperties)
        {
            _rootId = rootId;
            CheckedNodes = new ObservableCollection<ObjectNodeViewModel>();
            CheckedNodes.CollectionChanged += CheckedNodesChanged;
        }

        /// <summary>
        /// The checked object nodes; the same object may stand here through several nodes.
        /// </summary>
        public ObservableCollection<ObjectNodeViewModel> CheckedNodes { get; }

        protected virtual bool ShowAvailableForMeNode => true;

        /// <summary>
        /// Keeps the nodes' check marks in step with the collection.
        /// </summary>
        protected virtual void CheckedNodesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var node in e.OldItems.OfType<ObjectNodeViewModel>().Where(n => !CheckedNodes.Contains(n)))
                {
                    node.IsChecked = false;
                }
            }
            if (e.NewItems != null)
            {
                foreach (var node in e.NewItems.OfType<ObjectNodeViewModel>())
                {
                    node.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// The objects checked as the view opens (null: none); each is loaded and its node added to
        /// CheckedNodes.
        /// </summary>
        public void SetCheckedNodes(List<Guid> ids)
        {
            _initialCheckedNodes = ids ?? new List<Guid>();
            CheckedNodes.Clear();
            foreach (var id in _initialCheckedNodes)
            {
                LoadObject(_context.GetRepository(), _viewModelContext.ConnectionListener, _dialogService.UiThreadDispatcher, id, obj =>
                {
                    if (_nodeFactory.Create(obj, _viewModelContext, _nodeFactory, GetNodeViewModelBehaviorFactory(), _viewProperties) is ObjectNodeViewModel node)
                    {
                        CheckedNodes.Add(node);
                    }
                });
            }
        }

        /// <summary>
        /// The types a search is limited to; false (and null) when it is not limited by type.
        /// </summary>
        protected virtual bool GetTypesForSearchString(out List<INType> filteredTypes)
        {
            filteredTypes = null;
            return false;
        }

        /// <summary>
        /// The user's object types (not task or workflow types).
        /// </summary>
        protected IEnumerable<INType> GetUserTypes()
        {
            return Client.Search.QueryBuilderImpl.GetUserTypes(Repository, false);
        }

        /// <summary>
        /// Searches the root's subtree (of the types GetTypesForSearchString gives, when it limits
        /// them); the results node becomes the tree's root, and a later search refines it.
        /// </summary>
        protected void SearchWithString(string searchString)
        {
            if (GetTypesForSearchString(out var types))
            {
                var queryBuilder = QueryBuilderFactory.CreateEmptyQueryBuilder();
                queryBuilder.Must(ObjectFields.TypeId.BeAnyOf(types.Select(t => t.Id).ToArray()));
                searchString = $"{searchString} {queryBuilder}";
            }

            if (_searchResults == null)
            {
                _searchResults = new SearchResultsTreeViewModel(_viewModelContext, _nodeFactory, GetNodeViewModelBehaviorFactory(),
                    _viewProperties, _context.SortingService, _rootId);
                RootItem = _searchResults;
                _searchResults.ShowChildren = true;
            }
            _searchResults.Search(new SearchRequest(searchString, null, null, null, true, null));
        }
    }
}
