/*
 * Shows a stored smart-folder object as a node whose children come from a saved search. Opening
 * the node reads the saved criteria attribute and parses it. It then starts a context search
 * capped at ResultsPageSize, and puts the localized text in the search box without running it
 * again. GetSearchDefinition narrows that search to a saved context object when one is set. The
 * node subscribes to repository changes for its stored object. Each notification invalidates
 * properties and, if the node is open, restarts the search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.TasksNext.Agreement;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;
using Welletec.Pilot.Client.Controls.ListView;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Client.Controls.Search;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Signature;
using SearchKind = Welletec.Pilot.DataClasses.SearchKind;

namespace Welletec.Pilot.Client.Controls
{
    public class SmartFolderViewModel : SearchItemViewModel, IObjectNodeViewModel, IObjectsListener
    {
        /// <summary>
        /// Required stored object. It supplies the saved search attributes, the identity and most
        /// displayed values, and its Id is the key of the change subscription.
        /// </summary>
        private readonly IObject _storageItem;
        /// <summary>
        /// Caches filled on first read by AccessLevel and Title, and reset in ClearCachedProperties
        /// so they are computed again.
        /// </summary>
        private AccessLevel? _accessLevel;
        private string _title;
        /// <summary>
        /// Created on the first read of DeleteSource and reused afterwards.
        /// </summary>
        private IObjectTitleProvider _deleteSourceProvider;

        public SmartFolderViewModel(IObject storageItem,
            IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties,
            INodeSortingService nodeSortingService,
            IObjectsViewNavigationProvider navigationProvider = null)
            : base(viewModelContext,
                  nodeFactory,
                  behaviorFactory,
                  new NodeViewModelComparer(new SortStateS("Created", System.ComponentModel.ListSortDirection.Ascending), true),
                  viewProperties,
                  nodeSortingService)
        {
            // A null storageItem throws here, before any repository subscription is made.
            _storageItem = storageItem ?? throw new ArgumentNullException(nameof(storageItem));

            _navigationProvider = navigationProvider;
            // Registers this instance as a listener for its stored object, so Notify runs when
            // that object changes.
            viewModelContext.Context.GetRepository().Subscribe(new[] { storageItem.Id }, this);

            InitSortService();
        }

        /// <summary>
        /// Copy constructor. It reuses the source node's context, factories, view properties,
        /// sorting service and stored object, and makes its own repository subscription. Cached
        /// title and access level start empty.
        /// </summary>
        public SmartFolderViewModel(SmartFolderViewModel node)
            : base(node._viewModelContext,
                  node._nodeFactory,
                  node._behaviorFactory,
                  new NodeViewModelComparer(new SortStateS("Created", System.ComponentModel.ListSortDirection.Ascending), true),
                  node._viewProperties,
                  node._nodeSortingService)
        {
            _storageItem = node._storageItem;
            node._viewModelContext.Context.GetRepository().Subscribe(new[] { node._storageItem.Id }, this);
            InitSortService();
        }

        public IObject StorageItem => _storageItem;

        public string DisplayChildrenCount => string.Empty;

        public ImageSource FallIntoListViewIcon => Icons.Instance.LoupeIcon;

        public string DeleteUserName => this.GetDeleteUserName(_contextWrapper.GetRepository());

        public DateTime? DeleteDate => this.GetDeleteDate();

        public bool IsDeleted => this.GetIsDeleted();

        /// <summary>
        /// The ?? with assignment builds the provider once and returns that same provider on later
        /// reads.
        /// </summary>
        public IObjectTitleProvider DeleteSource => _deleteSourceProvider ?? (_deleteSourceProvider = this.GetDeleteSource(_contextWrapper.GetRepository(), _dialogService.UiThreadDispatcher));

        public SynchronizationState SynchronizationState => this.GetSynchronizationState();

        public bool IsReadOnly => this.GetIsReadOnly();

        public INType Type => _storageItem.Type;

        public IReadOnlyList<INFile> Files => _storageItem.ActualFileSnapshot.Files;

        public DateTime Created => StorageItem.Created;

        public string Author => StorageItem.Creator.ActualName();

        public DateTime ModifiedDate => StorageItem.ModifiedDate;

        public string ModifiedBy => StorageItem.ModifiedBy.ActualName();

        public ObjectState State => StorageItem.StateInfo.State;

        public bool CanCreate => AccessLevel.HasFlag(AccessLevel.Create);

        /// <summary>
        /// Computed from the repository on first use and then reused until ClearCachedProperties
        /// resets it. CanCreate reads it through this property.
        /// </summary>
        public AccessLevel AccessLevel => _accessLevel ?? (_accessLevel = StorageItem.CalcAccess(_contextWrapper.GetRepository())).Value;

        public AgreementProgress AgreementProgress => AgreementProgress.DoNotShow;

        public SigningProgressKind SigningProgressKind => SigningProgressKind.None;

        public override Guid NavigationId => StorageItem.Id;

        public bool IsSecret => this.GetIsSecret();

        protected override bool GetIsVisible()
        {
            return base.GetIsVisible() && this.CalcIsVisible();
        }

        protected override bool KeepSearchRequestWhenClosed => false;

        /// <summary>
        /// Passed as maxResultsCount when the folder opens, so one saved search returns at most
        /// 1000 results.
        /// </summary>
        protected override int ResultsPageSize => 1000;

        protected override void OnShowChildrenChanged()
        {
            base.OnShowChildrenChanged();
            // Closing the folder gets only the base handling; the search runs only when the folder
            // is opened.
            if (!ShowChildren)
            {
                return;
            }

            // The saved criteria are stored as a string attribute and parsed through an
            // InvariantCultureSearchExpressionContext. The same context later builds the search
            // request and the localized text.
            var searchStr = (string)_storageItem.Attributes["SearchCriteria 52F6E73A-D736-49CD-8807-5AD955506A37"];
            var factory = GetSmartFolderExpressionFactory();
            var context = new InvariantCultureSearchExpressionContext(_contextWrapper, _viewModelContext.DialogService);
            var expression = factory.Parse(searchStr, context);
            var searchRequest = context.GetSearchRequest(expression);

            // For an incomplete or empty expression, this returns before the children are cleared,
            // so the existing list stays and no search starts.
            if (expression.IsIncomplete || expression.IsEmpty)
            {
                return;
            }

            // Old results are removed before the new search starts, so results from two searches
            // do not mix.
            _children.Clear();
            // isContextSearch true makes GetSearchDefinition apply the saved context restriction.
            StartSearch(
                searchRequest.SearchString,
                searchRequest.FileSearchString,
                searchRequest.ContextSearchStrings,
                searchRequest.TypeFilter,
                ResultsPageSize,
                isContextSearch: true,
                sortCriteria: searchRequest.SortCriteria);

            // The localized form is passed with executeSearch false, so the search box text
            // matches the running query without starting it again.
            var localizedExpression = context.ToLocalizedExpression(searchStr, factory);

            this.Search(localizedExpression, executeSearch: false);
        }

        protected override DSearchDefinition GetSearchDefinition(string searchString,
            List<string> contextSearchStrings,
            string typeFilter,
            int maxResultsCount,
            bool isContextSearch,
            IReadOnlyList<SortCriterion> sortCriteria)
        {
            // An empty search string yields no definition at all, which is returned as null.
            if (string.IsNullOrEmpty(searchString))
            {
                return null;
            }

            // Read on every call, even when isContextSearch is false. new Guid throws on a null or
            // badly formatted attribute value.
            var ctxt = new Guid((string)_storageItem.Attributes["SearchContextObjectId 257E6DB2-F3A3-4231-83D4-DB57C3FF059E"]);
            if (isContextSearch)
            {
                // An empty id or the root id means no restriction. Any other id builds a subquery
                // that requires that context, and its string form is appended after a space. For
                // example, "report" becomes "report " followed by the subquery text.
                if (ctxt != Guid.Empty
                    && ctxt != DObject.RootId)
                {
                    var ctxtSubquery = QueryBuilderFactory.CreateEmptyQueryBuilder();
                    ctxtSubquery.Must(ObjectFields.Context.Be(ctxt));
                    searchString = $"{searchString} {ctxtSubquery}";
                }
            }

            List<DSortDefinition> sortDefinitions;
            // Without criteria, a single sort on the base field and direction is used. Otherwise
            // each criterion is converted in its given order.
            if (sortCriteria == null)
            {
                sortDefinitions = new List<DSortDefinition>
                {
                    new DSortDefinition { FieldName = SearchSortFieldName, Ascending = SearchSortDirection }
                };
            }
            else
            {
                sortDefinitions = sortCriteria.Select(x => x.ToSortDefinition()).ToList();
            }

            // The request uses SearchKind.Global and carries a new Guid, so each call produces a
            // distinct definition.
            return new DSearchDefinition(Guid.NewGuid(), new DSearchRequest(searchString, SearchKind.Global, maxResultsCount, sortDefinitions, contextSearchStrings, typeFilter));
        }

        /// <summary>
        /// Returns a new SearchExpressionFactory on each call. OnShowChildrenChanged uses it both
        /// to parse the criteria and to build their localized form.
        /// </summary>
        public static ISearchExpressionFactory GetSmartFolderExpressionFactory()
        {
            return new SearchExpressionFactory();
        }

        public Guid Id => _storageItem.Id;

        /// <summary>
        /// Id, RealId and NavigationId all return the stored object's id.
        /// </summary>
        public Guid RealId => _storageItem.Id;

        public override ImageSource Icon { get => TypeIconConverter.SmartFolderIcon; set { } }

        /// <summary>
        /// Cached from the stored object's title until ClearCachedProperties resets it.
        /// </summary>
        public override string Title => _title ?? (_title = StorageItem.Title);

        /// <summary>
        /// The ids and notification type are not read, so any change to the subscribed object
        /// invalidates properties. An open folder also restarts its search with SearchRequest.Empty
        /// and startNewSearch false.
        /// </summary>
        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            InvalidateProperties();
            if (ShowChildren)
            {
                RestartSearch(SearchRequest.Empty, startNewSearch: false);
            }
        }

        protected override string GetEmptySearchResultMessageText()
        {
            return Resources.EmptySmaryFolderHint;
        }

        public override bool ChildrenSupportNavigate { get => true; }

        public string CreatorDisplayName => ListViewVersionCreatedItemConverter.Convert(StorageItem, _contextWrapper.GetRepository());

        /// <summary>
        /// Base caches are cleared first. Dropping these two fields then makes the next read of
        /// AccessLevel and Title recompute them from the stored object.
        /// </summary>
        protected override void ClearCachedProperties()
        {
            base.ClearCachedProperties();

            _accessLevel = null;
            _title = null;
        }
    }
}
