/*
 * Carries out the collision journal operations for one coordination model tab. Journal and folder
 * objects are written through the object modifier, and each call applies its change at once. Reads
 * of the journal tree go through a folder observer; SetRootCollisionJournalFolder points it at the
 * root, and its updates are re-raised as DataObjectsUpdated. Every results, ids or search query
 * first merges the journal's result files into its local cache file and then reads that cache.
 * Highlighting, zoom and visibility are passed to the tab's objects tree and render view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.JournalDetails;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.SDK;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;
using JournalRequest = Welletec.Pilot.BimUtils.CollisionDetector.JournalRequest;
using Point3d = Welletec.Pilot.BimUtils.Point3dfm;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    /// <summary>
    /// The coordination model's clash journals ("bim_clashDetectionJournal" in
    /// "bim_modelCheckerJournalsFolder" folders): read through the folder observer, written through
    /// the modifier (ModifierHelper's journal attributes and relations), checked by the BIM server,
    /// whose result files (.crbm) are merged into a local cache and read there; shown in the tab's
    /// objects tree and render view.
    /// </summary>
    public class CollisionsJournalsService : ICollisionsJournalsService
    {
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly CoordinationModel _coordinationModel;
        private readonly IObjectsTree _objectsTree;
        private readonly RenderViewerViewModel _renderViewer;
        private readonly ICollisionDetectorService _collisionDetectorService;
        private readonly ICollisionDetectorFolderProvider _folderProvider;
        /// <summary>
        /// Reads and merges the per-journal cache files.
        /// </summary>
        private readonly ICollisionsDatabaseProvider _databaseProvider = new CollisionsJournalDatabaseProvider();
        /// <summary>
        /// Its update event is forwarded, and it is disposed with this service.
        /// </summary>
        private readonly RepositoryFolderObserver _folderObserver;

        public CollisionsJournalsService(IObjectsRepository repository, IObjectModifier modifier, IContextThreadDispatcher dispatcher, IFileProvider fileProvider,
            CoordinationModel coordinationModel, IObjectsTree objectsTree, RenderViewerViewModel renderViewer)
        {
            _repository = repository;
            _modifier = modifier;
            _dispatcher = dispatcher;
            _coordinationModel = coordinationModel;
            _objectsTree = objectsTree;
            _renderViewer = renderViewer;
            _collisionDetectorService = new CollisionDetectorService(repository);
            _folderProvider = new CollisionDetectorFolderProvider(fileProvider);
            _folderObserver = new RepositoryFolderObserver(repository, dispatcher);
            _folderObserver.DataObjectsUpdated += OnDataObjectsUpdated;
        }

        public event EventHandler DataObjectsUpdated;

        public bool IsInCollisionHighlightingMode { get; private set; }

        /// <summary>
        /// Types are looked up by name on every access.
        /// </summary>
        private IType JournalType => _repository.GetType("bim_clashDetectionJournal");
        private IType JournalFolderType => _repository.GetType("bim_modelCheckerJournalsFolder");

        public IDataObject CreateJournal(IDataObject journalsFolder, Guid journalId, string name, double weekDistance, bool startDetectionAuto,
            bool checkSpaces, bool checkVoids, bool includeDescendants, IList<Guid> leftSearchSets, IList<Guid> rightSearchSets)
        {
            var builder = ModifierHelper.CreateCollisionJournal(_modifier, JournalType, journalId, journalsFolder.Id, name, weekDistance,
                startDetectionAuto, checkSpaces, checkVoids, includeDescendants, leftSearchSets, rightSearchSets);
            // Each write method applies at once, so changes are never batched across calls.
            _modifier.Apply();
            return builder.DataObject;
        }

        public IDataObject CreateJournalFolder(IDataObject journalsFolder, Guid journalFolderId, string name)
        {
            var builder = _modifier.CreateById(journalFolderId, journalsFolder.Id, JournalFolderType).SetAttribute("name", name);
            _modifier.Apply();
            return builder.DataObject;
        }

        public void EditJournal(string name, double weekDistance, bool startDetectionAuto, bool checkSpaces, bool checkVoids, bool includeDescendants,
            IReadOnlyCollection<Guid> leftSearchSets, IReadOnlyCollection<Guid> rightSearchSets, IDataObject journalObject)
        {
            ModifierHelper.EditCollisionJournal(_modifier, journalObject, name, weekDistance, startDetectionAuto, checkSpaces, checkVoids,
                includeDescendants, leftSearchSets, rightSearchSets);
            _modifier.Apply();
        }

        public void SetJournalState(Guid id, ServerOperationStatus state)
        {
            // The state is stored as its integer value.
            _modifier.EditById(id).SetAttribute("issuesDetectionProcessState", (int)state);
            _modifier.Apply();
        }

        public void EditName(string name, Guid objectId)
        {
            _modifier.EditById(objectId).SetAttribute("name", name);
            _modifier.Apply();
        }

        public void DeleteJournals(List<Guid> journalIds)
        {
            foreach (var id in journalIds)
                _modifier.DeleteById(id);
            _modifier.Apply();
        }

        /// <summary>
        /// The journal's result files not yet in its local cache are merged into it, then read.
        /// </summary>
        public Task<ICollisionResults> GetCollisionResults(IDataObject journal, JournalRequest request)
        {
            // The cache update and the query both run on a thread-pool thread.
            return Task.Run(() => _databaseProvider.GetCollisionResults(UpdateCache(journal), request));
        }

        public async Task<IEnumerable<CollisionId>> GetCollisionsIds(Guid journalId)
        {
            // The journal is fetched on the dispatcher before the file work moves to the thread
            // pool. ToList makes the ids there.
            var journal = await _repository.GetObjectAsync(journalId, _dispatcher);
            return await Task.Run(() => _databaseProvider.GetCollisionsIds(UpdateCache(journal)).ToList());
        }

        public Task<Guid> DetectCollisionsAsync(Guid objectId, List<Guid> leftSearchSet, List<Guid> rightSearchSet)
        {
            return _collisionDetectorService.DetectCollisionsAsync(objectId, leftSearchSet, rightSearchSet);
        }

        /// <summary>
        /// Both elements of every collision of the journal; an unknown journal gives none.
        /// </summary>
        public HashSet<IfcNodeId> Search(Guid journalId)
        {
            // Only journals the folder observer holds are searched. Unlike the other queries, this
            // one runs on the calling thread.
            if (!_folderObserver.TryGetDataObjectById(journalId, out var journal))
                return new HashSet<IfcNodeId>();
            // Every collision adds both of its elements and the set drops repeats. For example,
            // (A,B) and (B,C) give {A,B,C}.
            return new HashSet<IfcNodeId>(_databaseProvider.GetCollisionResults(UpdateCache(journal), new JournalRequest())
                .SelectMany(c => new[] { c.FirstElementId, c.SecondElementId }));
        }

        private string UpdateCache(IDataObject journal)
        {
            var cache = _folderProvider.GetJournalCache(journal.Id);
            // A missing cache gets revision DateTime.MinValue. Otherwise the cache's stored
            // revision is passed, so the provider can limit the result files.
            var revision = System.IO.File.Exists(cache) ? _databaseProvider.GetCollisionJournalCacheRevision(cache) : DateTime.MinValue;
            _databaseProvider.MergeJournalFile(cache, _folderProvider.GetCollisionFiles(journal, revision).ToList());
            // The path is returned even when there was nothing to merge.
            return cache;
        }

        /// <summary>
        /// The journal's issue count.
        /// </summary>
        public void UpdateCollisionsJournal(IDataObject journal, IssueItem[] issueItems)
        {
            // Only the count is stored; for example, 12 issue items set issuesCount to 12.
            _modifier.Edit(journal).SetAttribute("issuesCount", issueItems.Length);
            _modifier.Apply();
        }

        /// <summary>
        /// The issues' elements are selected in the objects tree.
        /// </summary>
        public void HighlightCollisions(IReadOnlyList<IssueItem> oldIssueItems, IReadOnlyList<IssueItem> newIssueItems)
        {
            // The mode is on while any issue is highlighted. The old list is not read, and the new
            // selection replaces the tree's selection.
            IsInCollisionHighlightingMode = newIssueItems.Count > 0;
            // Both elements of each issue are taken, with duplicates removed.
            _objectsTree.SetSelectedObjects(newIssueItems.SelectMany(i => new[] { i.FirstIfcNode, i.SecondIfcNode }).Distinct().ToList());
        }

        public void DiscardHighlightCollisions(IReadOnlyList<IssueItem> issueItems)
        {
            IsInCollisionHighlightingMode = false;
            // An empty selection clears the highlight; the passed issues are not read.
            _objectsTree.SetSelectedObjects(new List<IfcNodeId>());
        }

        public bool HasRightsToEditJournal(Guid id)
        {
            // Edit rights are read for the current person on the journal itself.
            return _repository.GetCurrentAccess(id, _repository.GetCurrentPerson().Id).HasFlag(AccessLevel.Edit);
        }

        public bool HasRightsToCreateJournals(Guid parentId)
        {
            // Create rights are checked on the parent folder.
            return _repository.GetCurrentAccess(parentId, _repository.GetCurrentPerson().Id).HasFlag(AccessLevel.Create);
        }

        /// <summary>
        /// The element's actual state in the first model part that holds it.
        /// </summary>
        public IfcNode GetIfcNode(Guid guid)
        {
            // Model parts are tried in order, each asked for one history entry at
            // DateTime.MaxValue. The first non-null node wins; null means no part holds the
            // element.
            return _coordinationModel.ModelParts
                .Select(p => p.GetNodeHistoryFromActualSnapshot(guid, DateTime.MaxValue, 1).FirstOrDefault())
                .FirstOrDefault(n => n != null);
        }

        public void ZoomToFitCollision(IfcNodeId[] collisionNodesIds)
        {
            _renderViewer.ZoomToFit(collisionNodesIds);
        }

        /// <summary>
        /// The render view zooms to elements only: the box is not shown on its own.
        /// </summary>
        public void ZoomToFitMesh(Point3d min, Point3d max)
        {
        }

        public void CleanSingleMesh()
        {
            _renderViewer.CleanSingleMesh();
        }

        public IEnumerable<IDataObject> GetModelParts()
        {
            // Parts with no stored object are dropped.
            return _coordinationModel.ModelParts.Select(p => p.Source).Where(s => s != null).ToList();
        }

        public void HideAllButSelected(IfcNodeId[] selected)
        {
            // Every visible element outside the selection is hidden; the selected ones keep their
            // state.
            _objectsTree.ChangeNodesVisibility(_objectsTree.GetObjectIdsWithVisibleState().Except(selected).ToList(), false);
        }

        public void ResetHiddenNodes()
        {
            // Every hidden element is shown again, not only those hidden by HideAllButSelected.
            _objectsTree.ChangeNodesVisibility(_objectsTree.GetObjectIdsWithHiddenState().ToList(), true);
        }

        public DateTime? GetModelPartActualVersion(Guid modelPartId)
        {
            // Null when the part, its object or its actual snapshot is missing.
            return _coordinationModel.GetModelPart(modelPartId)?.Source?.ActualFileSnapshot?.Created;
        }

        public void SetRootCollisionJournalFolder(IDataObject rootDirectory)
        {
            _folderObserver.SetRootFolder(rootDirectory);
        }

        public IEnumerable<IDataObject> GetAllCollisionJournals()
        {
            // Journals are picked by type name from every object the observer enumerates.
            return _folderObserver.EnumerateAllDataObjectsInsideFolder().Where(o => o.Type.Name == "bim_clashDetectionJournal").ToList();
        }

        private void OnDataObjectsUpdated(object sender, EventArgs e)
        {
            // Re-raised with this service as sender.
            DataObjectsUpdated?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            _folderObserver.DataObjectsUpdated -= OnDataObjectsUpdated;
            // The handler is removed before the observer is disposed.
            _folderObserver.Dispose();
        }
    }
}
