/*
 * Collects the documents under a set of tree nodes by loading objects asynchronously, level by
 * level, and keeping those whose files match a file-name mask. Each CalcChildren call adds the ids
 * it requests to a shared pending list. Each load callback removes the ids it received, stores
 * matching objects and recurses into their children. When the pending list is empty, Documents is
 * filled from the collected dictionary and CalculationFinished is raised with true. A failed load
 * raises it with false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Dialogs;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.BatchPrint
{
    class DocumentCalculator
    {
        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Ids requested but not yet seen in a load callback. Calculation ends when this list
        /// becomes empty.
        /// </summary>
        private readonly List<Guid> _visitedList;
        /// <summary>
        /// Set the first time the pending list empties and never cleared, so the success event
        /// fires at most once per instance.
        /// </summary>
        private bool _isAllTreePassed;
        private IList<IVersionableObjectNodeViewModel> _selectedNodes;
        private readonly string _searchMask;

        public event EventHandler<SaveProjectDialog.CalculationObjectsEventArgs> CalculationFinished;
        public List<IObject> Documents { get; private set; }
       
        public bool ClearOldFiles { get; set; }

        public DocumentCalculator(IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher, string searchMask = "\\.xps$|\\.dwfx$")
        {
            _repository = repository;
            _connectionListener = connectionListener;
            _dispatcher = dispatcher;
            _searchMask = searchMask;
            _visitedList = new List<Guid>();
            Documents = new List<IObject>();
            _documents = new Dictionary<Guid, IObject>();
        }

        public void Calculate(IEnumerable<IVersionableObjectNodeViewModel> selectedNodes)
        {
            // Materialised once so that Count and the loop below do not enumerate the source
            // twice.
            _selectedNodes = selectedNodes as IList<IVersionableObjectNodeViewModel> ?? selectedNodes.ToList();

            // An empty selection reports success at once, and Documents stays as it was.
            if (_selectedNodes.Count == 0)
            {
                CalculationFinished(this, new SaveProjectDialog.CalculationObjectsEventArgs(true));
                return;
            }

            foreach (var item in _selectedNodes)
            {
                // Each selected node starts its own load. The parent id is passed only so the
                // callback can drop it from the pending list.
                CalcChildren(new[] { item.StorageItem.Id }, item.StorageItem.Parent.Id);
            }
        }

        private bool CheckBySearchMask(IObject obj)
        {
            // A null or empty mask accepts every object, including those without files.
            if (string.IsNullOrEmpty(_searchMask)) return true;
            if (obj.Files == null) return false;
            // An object qualifies if any one of its file names matches the mask. With the default
            // mask these are names ending in .xps or .dwfx.
            return obj.Files.Any(f => FileExtensionHelper.IsFileMatchesExtensionMask(f.Name, _searchMask));
        }

        private void CalcChildren(IEnumerable<Guid> ids, Guid parentGuid)
        {
            Action<IEnumerable<IObject>> callback = objects =>
            {
                var objs = objects as IList<IObject> ?? objects.ToList();
                foreach (var obj in objs)
                {
                    // Both the parent and the loaded object leave the pending list. Removing an id
                    // that is not present does nothing.
                    _visitedList.Remove(parentGuid);
                    _visitedList.Remove(obj.Id);

                    if (CheckBySearchMask(obj))
                    {
                        // Indexer assignment keeps one entry per id. It also replaces the null
                        // placeholders seeded by GetDocuments.
                        _documents[obj.Id] = obj;
                    }

                    // The nested call adds the children's ids to the pending list, so the
                    // traversal stays open until they arrive.
                    if (obj.Children.Tree.Count > 0)
                        CalcChildren(obj.Children.Tree, obj.Id);
                }

                if (_visitedList.Count == 0 && !_isAllTreePassed)
                {
                    _isAllTreePassed = true;
                    // Nulls are filtered out so that placeholders for ids that never loaded are
                    // not returned.
                    Documents = _documents.Select(d => d.Value).Where(d=> d!=null).ToList();
                    if (CalculationFinished != null)
                        CalculationFinished(this, new SaveProjectDialog.CalculationObjectsEventArgs(true));
                }
            };
            // A new loader is built for every level of the tree.
            var loader = new SimultaneousLoader(new ObjectsLoader(_repository, _connectionListener, _dispatcher));
            _visitedList.AddRange(ids);

            // The failure callback reports false and leaves Documents unchanged.
            loader.Load(ids, callback, () => { if (CalculationFinished != null) CalculationFinished(this, new SaveProjectDialog.CalculationObjectsEventArgs(false)); });
        }

        public IConnectionListener GetConnectionListener()
        {
            return _connectionListener;
        }

        private Dictionary<Guid, IObject> _documents;
        /// <summary>
        /// Seeds a null entry for each id, so a duplicate id makes Dictionary.Add throw. It then
        /// loads those ids with Guid.Empty as the parent.
        /// </summary>
        public void GetDocuments(IEnumerable<Guid> docsGuids)
        {
            foreach (var guid in docsGuids)
            {
                _documents.Add(guid, null);
            }
            CalcChildren(docsGuids, Guid.Empty);
        }
    }
}
