/*
 * Loads a reference-book object and all its descendants, level by level, with a children loader.
 * Load records the source id and requests it. Each ChildrenLoaded batch stores the returned
 * objects and requests the children that pass the type filter. Completed fires once a batch brings
 * no further children, or a cancellation happens, while no ids are still pending. _loading holds
 * ids that have been requested but not yet returned, and _loaded maps each returned id to its
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook
{
    public class ReferenceBookLoader : IChildrenLoaderListener
    {
        private readonly HashSet<Guid> _loading = new HashSet<Guid>();
        private readonly Dictionary<Guid, IObject> _loaded = new Dictionary<Guid, IObject>();

        private Guid _sourceId;
        private readonly IContextWrapper _context;
        private readonly Common.IContextThreadDispatcher _dispatcher;
        private readonly ListViewTypeFilter _filter;

        public event EventHandler<ReferenceBookLoadedEventArgs> Completed;

        public class ReferenceBookLoadedEventArgs : EventArgs
        {
            public Guid SourceId { get; private set; }
            public Dictionary<Guid, IObject> Objects { get; private set; }

            public ReferenceBookLoadedEventArgs(Guid sourceId, Dictionary<Guid, IObject> objects)
            {
                SourceId = sourceId;
                Objects = objects;
            }
        }

        public ReferenceBookLoader(IContextWrapper context, Common.IContextThreadDispatcher dispatcher)
        {
            _context = context;
            _dispatcher = dispatcher;
            // The repository is fetched from the context each time the filter needs it, rather
            // than once here.
            _filter = new ListViewTypeFilter(() => _context.GetRepository());
        }

        public void Load(Guid sourceId)
        {
            _sourceId = sourceId;
            StartLoad(new[] { sourceId });
        }

        /// <summary>
        /// Ids are marked as pending before the request goes out. Each call creates a new
        /// low-priority loader that reports back to this object.
        /// </summary>
        private void StartLoad(IEnumerable<Guid> ids)
        {
            foreach (var id in ids)
            {
                _loading.Add(id);
            }
            var loader =
                new NodeViewModelChildrenLoader(_context.GetRepository(), _dispatcher, this,
                    _context.GetConnectionListener(_dispatcher), OperationPriority.Low);
            loader.LoadChildren(ids);
        }

        /// <summary>
        /// For example, if the source returns with children B and C that pass the filter, they are
        /// requested and nothing completes yet. If B and C then return with no children, the id
        /// list is empty and CheckCompleted runs. It fires Completed only if no other batch is
        /// still pending.
        /// </summary>
        public void ChildrenLoaded(IEnumerable<IObject> childObjects, bool allLoaded)
        {
            var ids = new List<Guid>();
            foreach (var o in childObjects)
            {
                _loading.Remove(o.Id);
                // Indexing by id means an object that arrives again overwrites the earlier one
                // instead of throwing.
                _loaded[o.Id] = o;
                ids.AddRange(o.Children.Filter(_filter));
            }

            var hasCompletedRecursiveLoad = !ids.Any();

            StartLoad(ids);

            if (hasCompletedRecursiveLoad)
            {
                CheckCompleted();
            }
        }

        private void CheckCompleted()
        {
            // The handler receives the live _loaded dictionary itself, not a copy.
            if (!_loading.Any() && Completed != null)
            {
                Completed(this, new ReferenceBookLoadedEventArgs(_sourceId, _loaded));
            }
        }

        /// <summary>
        /// Cancelled ids stop counting as pending, which can let Completed fire.
        /// </summary>
        public void CancelLoadChildren(IEnumerable<Guid> ids)
        {
            foreach (var id in ids)
            {
                _loading.Remove(id);
            }
            CheckCompleted();
        }
    }
}
