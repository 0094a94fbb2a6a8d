/*
 * Finds the Preload folder among the server's extension folders, waits until every extension
 * object beneath it has reported loading, then tells the init listener once. FindPreloadFolder
 * loads the root object, keeps the children of type Extension_folder, picks the one titled
 * Preload, and walks its subtree collecting the ids of objects whose type is Extension. OnLoad
 * always records the reported id in _loadedIds, but removes it from the wait list only when no
 * search is running. Ids reported during the search are filtered out when the wait list is filled.
 * A missing root, folder type match or Preload folder, or any exception, reports initialization
 * straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Extensions
{
    class ExtensionsInitializeService
    {
        private readonly IExtensionInitListener _initListener;
        private bool _notified;
        /// <summary>
        /// Extension ids still expected from OnLoad; filled only after FindPreloadFolder's
        /// traversal ends.
        /// </summary>
        private readonly List<Guid> _waitingForIds = new List<Guid>();
        /// <summary>
        /// Every id ever reported, so ids that arrive before the wait list exists are not waited
        /// for afterwards.
        /// </summary>
        private readonly HashSet<Guid> _loadedIds = new HashSet<Guid>();
        /// <summary>
        /// True while FindPreloadFolder runs; OnLoad then only records the id, because the wait
        /// list is not built yet.
        /// </summary>
        private bool _searching;

        protected readonly IProjectionsRepository _repository;
        protected readonly IConnectionListener _connectionListener;
        protected readonly IContextThreadDispatcher _dispatcher;

        public ExtensionsInitializeService(
            IExtensionInitListener initListener, 
            IProjectionsRepository repository, 
            IConnectionListener connectionListener, 
            IContextThreadDispatcher dispatcher)
        {
            _initListener = initListener;
            _repository = repository;
            _connectionListener = connectionListener;
            _dispatcher = dispatcher;
        }

        public void OnLoad(Guid extensionId)
        {
            _loadedIds.Add(extensionId);
            if (_searching) return;
            _waitingForIds.Remove(extensionId);
            NotifyInitialized();
        }

        
        public async Task<IObject> FindPreloadFolder(Guid rootId)
        {
            _searching = true;
            try
            {
                // Loads with high priority through the repository, connection listener and
                // dispatcher given to the constructor.
                var loader = new AsyncObjectLoader(_repository, _connectionListener, _dispatcher, OperationPriority.High);
                var root = await loader.LoadAsync(rootId);
                if (root == null)
                {
                    NotifyInitialized();
                    return null;
                }

                var extFolderType = _repository.GetType("Extension_folder");
                // Only direct children of the root with the Extension_folder type are considered;
                // their full objects are loaded next so their titles can be read.
                var extensionFolders = root.Children.Where(c => c.TypeId == extFolderType.Id).ToList();
                if (!extensionFolders.Any())
                {
                    NotifyInitialized();
                    return null;
                }

                var headsFolders = await loader.LoadAsync(extensionFolders.Select(c => c.ObjectId));
                // The first loaded folder titled exactly Preload wins, and any further match is
                // ignored.
                var preloadFolder = headsFolders.FirstOrDefault(f => f.Title == "Preload");
                if (preloadFolder == null)
                {
                    NotifyInitialized();
                    return null;
                }

                var childrenIds = await TraverseChildren(preloadFolder);
                // Ids are added only after the traversal finishes; those already reported by
                // OnLoad during it are skipped.
                _waitingForIds.AddRange(childrenIds.Where(id => !_loadedIds.Contains(id)));
                // If every collected id was already reported, the list stays empty and the
                // listener fires here.
                NotifyInitialized();
                return preloadFolder;
            }
            catch (Exception)
            {
                NotifyInitialized();
                return null;
            }
            finally
            {
                // Cleared on every exit, including early returns and exceptions, so later OnLoad
                // calls go straight to the wait list.
                _searching = false;
            }
        }

        private void NotifyInitialized()
        {
            if (_notified) return;
            if (_waitingForIds.Count != 0) return;
            _initListener.OnInitialized();
            _notified = true;
        }

        private async Task<IEnumerable<Guid>> TraverseChildren(IObject parent)
        {
            var loader = new AsyncObjectLoader(_repository, _connectionListener, _dispatcher, OperationPriority.High);

            var objs = new Stack<IObject>();
            var ids = new List<Guid>();

            objs.Push(parent);
            while (objs.Any())
            {
                var obj = objs.Pop();
                // Objects without children are skipped before any load is requested.
                if (!obj.Children.Any())
                {
                    continue;
                }
                // Children are loaded one parent at a time. An object can be both an Extension and
                // a parent; its id is then collected and its subtree walked too.
                foreach (var child in await loader.LoadAsync(obj.Children.Select(c => c.ObjectId)))
                {
                    if (child.Children.Any())
                    {
                        objs.Push(child);
                    }
                    if (child.Type.Name == "Extension")
                    {
                        ids.Add(child.Id);
                    }
                }
            }

            return ids;
        }
    }
}
