/*
 * Loads the annotations of one document version through a repository search built from the filter
 * text, and keeps them current. SetAnnotationsFilter stores the text and replaces the running
 * search. The old definition is removed and a new one with a fresh id is added. UpdateSearchResult
 * compares each result set with the loaded annotations. It processes new ones that are loaded and
 * viewable, and deletes those no longer found. Object change notifications from Notify are
 * reprocessed only for ids this builder subscribed to. _subscriptions records those ids, so
 * Dispose can unsubscribe each one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.XpsRender.Annotations;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;

namespace Welletec.Pilot.Client.Xps.Annotations
{
    public class SearchAnnotationsBuilder : AnnotationsBuilderBase, ISearchListener, IDispatchingListener,
        IObjectsListener
    {
        private readonly HashSet<Guid> _subscriptions;
        private readonly IDocumentObject _documentObject;
        private readonly IDialogService _dialogService;
        private readonly DateTime _version;
        private readonly InvariantAnnotationSearchExpressionContext _searchExpressionConverter;

        private string _searchString = "";
        /// <summary>
        /// int.MaxValue places no practical cap on the number of search results.
        /// </summary>
        private int _searchResultsToLoad = int.MaxValue;
        /// <summary>
        /// Guid.Empty means no search has been added yet, so there is nothing to remove.
        /// </summary>
        private Guid _searchDefinitionId = Guid.Empty;

        public SearchAnnotationsBuilder(
            IContextWrapper context,
            IDialogService dialogService,
            IDocumentObject documentObject,
            IOnAnnotationLoadListener listener,
            DateTime version)
            : base(context.GetRepository(), listener, documentObject.DObject)
        {
            _documentObject = documentObject;
            _dialogService = dialogService;
            _version = version;
            _subscriptions = new HashSet<Guid>();
            _searchExpressionConverter = new InvariantAnnotationSearchExpressionContext(context, dialogService);
        }

        public IContextThreadDispatcher Dispatcher => _dialogService.UiThreadDispatcher;

        public override DateTime? CurrentVersion => _version;

        /// <summary>
        /// Does nothing. Annotations arrive through the search started in
        /// LoadPilotStoredAnnotations.
        /// </summary>
        public override void BuildAnnotations()
        {
        }

        protected override void LoadPilotStoredAnnotations()
        {
            // The filter text is parsed and turned into a request limited to this document object
            // and version.
            var searchExpression = _searchExpressionConverter.SearchExpressionFactory.Parse(_searchString, _searchExpressionConverter);
            var request = _searchExpressionConverter.GetSearchRequest(searchExpression, _documentObject.DObject, _version);
            // Removes the previous search so it stops producing results. Late results still
            // carrying the old id are dropped in UpdateSearchResult.
            if (_searchDefinitionId != Guid.Empty)
            {
                _repository.RemoveSearch(_searchDefinitionId);
            }
            _searchDefinitionId = Guid.NewGuid();
            // Results are sorted by DObject.Level in ascending order and limited to
            // _searchResultsToLoad.
            var searchDefinition = new DSearchDefinition
            {
                Id = _searchDefinitionId,
                Request =
                {
                    SearchKind = SearchKind.Objects,
                    SearchString = request,
                    MaxResults = _searchResultsToLoad,
                    SortDefinitions = { new DSortDefinition { FieldName = "DObject.Level", Ascending = true } }
                }
            };

            _repository.AddSearch(searchDefinition, this);
        }

        public override void DeleteAnnotations(IEnumerable<Guid> ids)
        {
            // Only ids currently loaded count as deleted, and unknown ids are ignored.
            var deletedAnnotations = ids.Where(id => _loadedAnnotations.ContainsKey(id)).ToList();
            // Copies all loaded entries before removal, so the completion call below still
            // receives the data of the removed annotations.
            var deletedAnnotationData = _loadedAnnotations.ToDictionary(x => x.Key, y => y.Value);
            foreach (var id in deletedAnnotations)
            {
                _loadedAnnotations.Remove(id);
                Unsubscribe(id);
            }

            // Reports the removals with empty added and updated arrays.
            LoadAnnotationFromDatabaseCompleted(Array.Empty<AnnotationContainerWithAttributes>(),
                Array.Empty<AnnotationContainerWithAttributes>(), deletedAnnotations, deletedAnnotationData);
        }

        public override void AddAnnotation(AnnotationContainerWithAttributes annotation)
        {
            base.AddAnnotation(annotation);
            // Subscribes after the base add, so later changes to this annotation reach Notify.
            Subscribe(annotation.Id);
        }

        public override void SetAnnotationsFilter(string selectedFilter)
        {
            _searchString = selectedFilter;
            LoadPilotStoredAnnotations();
        }

        public void UpdateSearchResult(Guid searchDefinitionId, IEnumerable<Guid> found, long totalResults,
            SearchResultKind searchResultsKind)
        {
            // Results from a search that has since been replaced are ignored.
            if (searchDefinitionId != _searchDefinitionId)
            {
                return;
            }

            // Example: loaded {A, B} and found {B, C} give new {C} and deleted {A}.
            var newAnnotationsIds = found.Except(_loadedAnnotations.Keys).ToList();
            var deletedAnnotationIds = _loadedAnnotations.Keys.Except(found).ToList();
            var newAnnData = new List<IObject>();

            foreach (var annotation in _repository.GetObjects(newAnnotationsIds))
            {
                // Subscribes even when the object is not loaded or not viewable, so a later Notify
                // can process it once it is.
                Subscribe(annotation.Id);
                if (annotation.DataState != DataState.Loaded || !HasAccess(annotation))
                    continue;
                newAnnData.Add(annotation);
            }

            if (newAnnData.Any())
            {
                ProcessRemarks(newAnnData, _version);
            }

            if (deletedAnnotationIds.Any())
            {
                DeleteAnnotations(deletedAnnotationIds);
            }
        }

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Materialises the ids once to avoid enumerating the sequence more than once.
            var idsArray = ids as Guid[] ?? ids.ToArray();
            var annData = new List<IObject>();
            foreach (var id in idsArray)
            {
                // Skips ids this builder has not subscribed to.
                if (!_subscriptions.Contains(id))
                    continue;

                var remark = _repository.GetCachedObject(id);
                if (remark.DataState != DataState.Loaded || !HasAccess(remark))
                    continue;
                annData.Add(remark);
            }

            if (annData.Any())
            {
                ProcessRemarks(annData, _version);
            }
        }

        private bool HasAccess(IObject obj)
        {
            var criteria = obj.CalcAccess(_repository);
            // Requires the object to be outside the recycle bin, not deleted, and viewable by the
            // current user.
            return !obj.IsInRecycleBin && !obj.IsDeleted && criteria.HasFlag(AccessLevel.View);
        }

        private void Subscribe(Guid id)
        {
            _repository.Subscribe(new[] { id }, this);
            _subscriptions.Add(id);
        }

        private void Unsubscribe(Guid id)
        {
            _repository.Unsubscribe(new[] { id }, this);
            _subscriptions.Remove(id);
        }

        public override void Dispose()
        {
            // Iterates over a copy, because Unsubscribe removes ids from _subscriptions during the
            // loop.
            foreach (var id in _subscriptions.ToList())
            {
                Unsubscribe(id);
            }

            _repository.RemoveSearch(_searchDefinitionId);

            _loadedAnnotations.Clear();
        }
    }
}
