/*
 * Collects the objects that hold matching files beneath chosen tree nodes by loading them level by
 * level through a SimultaneousLoader, following filtered children and shortcut targets.
 * CalcChildren is the recursive core: ids go into _visitedList before each load and leave it as
 * their objects arrive, so the list empties only when every branch is done, and
 * CalculationFinished is raised then. Matching objects gather in _documents and become Documents
 * at the end. StartLoad with nodes, or GetDocuments with ids, starts a pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.BatchPrint
{
    public class ObjectsRecursiveLoader
    {
        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Ids requested from the loader whose objects have not yet arrived; an empty list is the
        /// completion test.
        /// </summary>
        private readonly List<Guid> _visitedList;
        /// <summary>
        /// Set once the completion event has been raised, so this path raises it at most once per
        /// instance.
        /// </summary>
        private bool _isAllTreePassed;
        private IList<IVersionableObjectNodeViewModel> _selectedNodes;
        /// <summary>
        /// Regex over file names; the default accepts names ending in .xps, .pdf or .dwfx, and a
        /// null or empty mask accepts every object.
        /// </summary>
        private readonly string _searchMask;
        private readonly ITypeFilter _filter;
        private INodeSortingService _sortingService;
        /// <summary>
        /// Keyed by object id, so an object reached by several paths, such as directly and through
        /// a shortcut, is stored once.
        /// </summary>
        private readonly Dictionary<Guid, IObject> _documents;
        public event EventHandler<CalculationObjectsEventArgs> CalculationFinished;
        public List<IObject> Documents { get; private set; }

        public bool ClearOldFiles { get; set; }

        public ObjectsRecursiveLoader(INodeSortingService sortingService, IProjectionsRepository repository, IConnectionListener connectionListener,
            IContextThreadDispatcher dispatcher, ITypeFilter typeFilter, string searchMask = @"\.xps$|\.pdf$|\.dwfx$")
        {
            _repository = repository;
            _sortingService = sortingService;
            _connectionListener = connectionListener;
            _dispatcher = dispatcher;
            _searchMask = searchMask;
            _visitedList = new List<Guid>();
            Documents = new List<IObject>();
            _documents = new Dictionary<Guid, IObject>();
            _filter = typeFilter;
        }

        public void StartLoad(IEnumerable<IVersionableObjectNodeViewModel> selectedNodes)
        {
            _selectedNodes = selectedNodes as IList<IVersionableObjectNodeViewModel> ?? selectedNodes.ToList();
            // With nothing selected no load starts, so completion is reported here.
            if (_selectedNodes.Count == 0)
                CalculationFinished.Invoke(this, new CalculationObjectsEventArgs(true));

            foreach (var node in _selectedNodes)
                CalcChildren(new[] { node.StorageItem.Id }, node.StorageItem.Parent.Id);
        }

        private bool CheckBySearchMask(IObject obj)
        {
            if (string.IsNullOrEmpty(_searchMask))
                return true;
            // An object with no current file snapshot has no files to match and is left out.
            if (obj.ActualFileSnapshot == null)
                return false;
            return obj.ActualFileSnapshot.Files.Any(f => FileExtensionHelper.IsFileMatchesExtensionMask(f.Name, _searchMask));
        }

        private void CalcChildren(IEnumerable<Guid> ids, Guid parentGuid)
        {
            // Runs when the loader delivers the objects for ids; it queues further loads before it
            // checks for completion.
            var action = new Action<IEnumerable<IObject>>(objects =>
            {
                var items = objects.ToList();

                var sortState = _sortingService.GetNodeSortState(parentGuid);
                // Siblings are sorted by the sort state stored for their parent, so they are
                // processed, and their loads started, in that order.
                items.Sort(new ObjectComparer(sortState));

                foreach (var item in items)
                {
                    _visitedList.Remove(parentGuid);
                    _visitedList.Remove(item.Id);
                    // An object of the type named here whose attribute parses as a Guid is
                    // followed to that object as a new root, with Guid.Empty as parent.
                    if (item.Type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8" && item.Attributes.TryGetValue("Shortcut_object_id_CF11FD82-3D56-4DBC-B7F8-DF91CA1F9885", out var id) && Guid.TryParse(id.Value.ToString(), out var objId))
                    {
                        CalcChildren(new[] { objId }, Guid.Empty);
                    }
                    if (CheckBySearchMask(item))
                        _documents[item.Id] = item;

                    // Only children accepted by _filter are loaded; their ids are queued before
                    // the check below, so the list cannot empty while they are pending.
                    var result = item.Children.Filter(_filter).ToList();
                    if (result.Count > 0)
                        CalcChildren(result, item.Id);
                }
                // Example: R requested gives [R]; R arrives with children C1, C2, so R leaves and
                // C1, C2 join; when both arrive with no children the list is empty and the event
                // fires.
                if (_visitedList.Count == 0 && !_isAllTreePassed)
                {
                    _isAllTreePassed = true;
                    // Null values come from ids seeded by GetDocuments whose objects never matched
                    // the search mask.
                    Documents = _documents.Select(d => d.Value).Where(d => d != null).ToList();

                    CalculationFinished?.Invoke(this, new CalculationObjectsEventArgs(true));
                }
            });
            var simultaneousLoader = new SimultaneousLoader(new ObjectsLoader(_repository, _connectionListener, _dispatcher));

            // Added before Load, so even a callback that runs at once finds its ids to remove.
            _visitedList.AddRange(ids);

            // Any load failure reports an unsuccessful finish.
            Action error = () => CalculationFinished?.Invoke(this, new CalculationObjectsEventArgs(false));
            simultaneousLoader.Load(ids, action, error);

        }

        public IConnectionListener GetConnectionListener()
        {
            return _connectionListener;
        }

        public void GetDocuments(IEnumerable<Guid> docsGuids)
        {
            var files = docsGuids.Distinct().ToList();

            foreach (var file in files)
            {
                // Seeding reserves an entry per requested id; one whose object never matches the
                // mask stays null and is dropped from Documents.
                if (!_documents.ContainsKey(file))
                    _documents.Add(file, null);
            }

            CalcChildren(files, Guid.Empty);
        }

        public void StartLoad(Guid nodeId)
        {
            var list = new List<Guid>();
            list.Add(nodeId);

            GetDocuments(list);
        }
    }
}
