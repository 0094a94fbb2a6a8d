/*
 * Stores search sets and their folders in the repository and reads them back. Each write method
 * stages one change on the shared modifier and applies it at once. Reads go through a folder
 * observer that the constructor creates and that SetRootSearchSetFolder roots. The observer's
 * update event is raised again as this service's own event, so listeners never deal with the
 * observer directly. The static reader turns a search set's JSON attributes into a
 * SearchSetStateEx, and the id lookup uses it too. Dispose detaches from the observer and disposes
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.SDK;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab
{
    /// <summary>
    /// The coordination model's search sets: "bim_searchSet" objects (the search request, the
    /// collision journal references and the search set references as JSON attributes) in the
    /// "bim_searchSetsFolder" folders, read through the folder observer, written through the modifier.
    /// </summary>
    public class SearchItemsService : ISearchItemsService
    {
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;

        /// <summary>
        /// The observer is created here and belongs to this service, which disposes it in Dispose.
        /// </summary>
        public SearchItemsService(IObjectsRepository repository, IObjectModifier modifier, IContextThreadDispatcher dispatcher)
        {
            _repository = repository;
            _modifier = modifier;
            RepositoryFolderObserver = new RepositoryFolderObserver(repository, dispatcher);
            RepositoryFolderObserver.DataObjectsUpdated += OnDataObjectsUpdated;
        }

        public IRepositoryFolderObserver RepositoryFolderObserver { get; }

        public event EventHandler DataObjectsUpdated;

        /// <summary>
        /// Both types are looked up by name on each access rather than cached, so every create call
        /// asks the repository again.
        /// </summary>
        private IType SearchSetType => _repository.GetType("bim_searchSet");
        private IType SearchSetFolderType => _repository.GetType("bim_searchSetsFolder");

        public Guid CreateSearchSetFolder(Guid parentId)
        {
            // The id is made here rather than by the server, so it can be returned at once. The
            // folder's name starts as its type's title.
            var id = Guid.NewGuid();
            _modifier.CreateById(id, parentId, SearchSetFolderType).SetAttribute("name", SearchSetFolderType.Title);
            // Every write method applies its own change right away, so each call is a separate
            // change and nothing staged waits for a later call.
            _modifier.Apply();
            return id;
        }

        public Guid CreateSearchSet(Guid parentId, string searchRequest, string collisionSearchSetString, string searchSetReferenceString)
        {
            // As with folders, the id is chosen locally, and the new set starts with its type's
            // title as its name.
            var id = Guid.NewGuid();
            ModifierHelper.CreateSearchSet(_modifier, id, parentId, SearchSetType, SearchSetType.Title, searchRequest, collisionSearchSetString, searchSetReferenceString);
            _modifier.Apply();
            return id;
        }

        public void RewriteSearchSet(Guid id, string searchRequest, string collisionSearchSetString, string searchSetReferenceString)
        {
            ModifierHelper.UpdateSearchSet(_modifier, id, null, searchRequest, collisionSearchSetString, searchSetReferenceString);
            _modifier.Apply();
        }

        public void EditSearchItemName(Guid id, string name)
        {
            _modifier.EditById(id).SetAttribute("name", name);
            _modifier.Apply();
        }

        public void DeleteSearchItems(List<Guid> ids)
        {
            // All deletions are staged first and applied together, so a list of three ids makes
            // one change. An empty list still calls Apply with nothing staged.
            foreach (var id in ids)
                _modifier.DeleteById(id);
            _modifier.Apply();
        }

        public bool HasRightsToEditSearchItem(Guid id)
        {
            // HasFlag is true only when every bit of Edit is set in the access the repository
            // computes for the current person on this object.
            return _repository.GetCurrentAccess(id, _repository.GetCurrentPerson().Id).HasFlag(AccessLevel.Edit);
        }

        public bool HasRightsToCreateChild(Guid parentId)
        {
            // The question is about the parent object: the Create bit must be present in the
            // current person's access to it.
            return _repository.GetCurrentAccess(parentId, _repository.GetCurrentPerson().Id).HasFlag(AccessLevel.Create);
        }

        public void SetRootSearchSetFolder(IDataObject rootFolder)
        {
            RepositoryFolderObserver.SetRootFolder(rootFolder);
        }

        public IEnumerable<IDataObject> GetAllSearchSets()
        {
            // Only objects whose type name is bim_searchSet are kept, so folders are left out.
            // ToList takes a snapshot, so later observer updates do not change the returned list.
            return RepositoryFolderObserver.EnumerateAllDataObjectsInsideFolder().Where(o => o.Type.Name == "bim_searchSet").ToList();
        }

        public bool TryGetSearchSetState(Guid searchSetId, out SearchSetStateEx result)
        {
            result = null;
            // An id unknown to the observer, or one that names a folder or any other type, gives
            // false with a null result.
            if (!RepositoryFolderObserver.TryGetDataObjectById(searchSetId, out var searchSet) || searchSet.Type.Name != "bim_searchSet")
                return false;
            result = GetSearchSetStateFromDataObj(searchSet);
            return true;
        }

        /// <summary>
        /// A search set object's state, read as the server's search set state provider reads it.
        /// </summary>
        public static SearchSetStateEx GetSearchSetStateFromDataObj(IDataObject source)
        {
            // A missing attribute leaves its value null, and null is passed on to the matching
            // deserializer. Because the method is static, callers that have only an IDataObject
            // can use it.
            source.Attributes.TryGetValue("searchRequest", out var searchRequest);
            source.Attributes.TryGetValue("collisionSearchRequest", out var collisions);
            source.Attributes.TryGetValue("searchSetReference", out var references);
            return new SearchSetStateEx(source.Id,
                SearchSetsUtils.SearchSetSerializer.DeserializeFromJson(searchRequest?.ToString()),
                SearchSetsUtils.DeserializeCollisionJournals(collisions?.ToString()),
                SearchSetsUtils.DeserializeSearchSetReferences(references?.ToString()));
        }

        private void OnDataObjectsUpdated(object sender, EventArgs e)
        {
            // Raised with this service as sender and empty arguments, so handlers see the service
            // instead of the observer and get none of the observer's arguments.
            DataObjectsUpdated?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            // The handler is removed before the observer is disposed.
            RepositoryFolderObserver.DataObjectsUpdated -= OnDataObjectsUpdated;
            RepositoryFolderObserver.Dispose();
        }
    }
}
