/*
 * Mirrors one folder object's children as a tree of nodes and reports the ids of extensions
 * anywhere beneath it to a listener. Children are sorted by type name into extension nodes, nested
 * folder nodes, or unknown ids. Nested folders use this node as their listener, so their additions
 * and removals bubble up through it and are remembered here. The node subscribes to its own object
 * in the repository, and each notification for it reruns a diff of the current children against
 * the tracked ones. Loader callbacks and listener calls do nothing once the node is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.Extensions
{
    internal class ExtensionFolderNode : IObjectsListener, IExtensionFolderNodeListener, IDisposable
    {
        private readonly IObject _obj;
        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IExtensionFolderNodeListener _listener;

        private readonly Dictionary<Guid, ExtensionNode> _childExtensions = new Dictionary<Guid, ExtensionNode>();
        private readonly Dictionary<Guid, ExtensionFolderNode> _childExtensionFolders = new Dictionary<Guid, ExtensionFolderNode>();
        /// <summary>
        /// Children of neither known type. Their ids stay here so later diffs do not load them
        /// again; forbidden ones are also watched until access changes.
        /// </summary>
        private readonly HashSet<Guid> _unknownChildren = new HashSet<Guid>();
        /// <summary>
        /// Extension ids reported by nested folders. A parent reads them through GetAllExtensions
        /// when it removes this folder.
        /// </summary>
        private readonly HashSet<Guid> _subFolderExtensions = new HashSet<Guid>();

        private bool _isDisposed;

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public ExtensionFolderNode(IObject obj, IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher, IExtensionFolderNodeListener listener)
        {
            _obj = obj;
            _repository = repository;
            _connectionListener = connectionListener;
            _dispatcher = dispatcher;
            _listener = listener;
            ReloadChildren();
            repository.Subscribe(new[] { obj.Id }, this);
        }

        public void Dispose()
        {
            _repository.Unsubscribe(new[] { _obj.Id }, this);
            if (_unknownChildren.Any())
                _repository.Unsubscribe(_unknownChildren.ToList(), this);

            foreach (var pair in _childExtensions)
                pair.Value.Dispose();
            foreach (var pair in _childExtensionFolders)
                pair.Value.Dispose();
            _isDisposed = true;
        }

        private IEnumerable<Guid> GetAllExtensions()
        {
            // Union drops duplicates, so an id that is both a direct child extension and one
            // reported from below appears once.
            return _childExtensions.Keys.Union(_subFolderExtensions).ToList();
        }

        private void ReloadChildren()
        {
            var actualChildren = _obj.Children.Select(x => x.ObjectId).ToList();

            // Diff against every tracked set. Example: children {A,B} and tracked {B,C} give new
            // {A} and remove {C}.
            var newObjects = actualChildren.Except(_childExtensions.Keys).Except(_childExtensionFolders.Keys).Except(_unknownChildren).ToList();
            var removeObjects = _childExtensions.Keys.Union(_childExtensionFolders.Keys).Union(_unknownChildren).Except(actualChildren).ToList();

            if (newObjects.Any())
            {
                var loader = CreateLoader();
                // Children are not created here; AddChildren receives the loaded objects.
                loader.Load(newObjects, AddChildren, null);
            }
            foreach (var removeId in removeObjects)
            {
                if (_childExtensions.ContainsKey(removeId))
                {
                    var node = _childExtensions[removeId];
                    node.Dispose();

                    _childExtensions.Remove(removeId);
                    _listener.OnRemoved(removeId);
                }
                if (_childExtensionFolders.ContainsKey(removeId))
                {
                    var node = _childExtensionFolders[removeId];
                    node.Dispose();

                    _childExtensionFolders.Remove(removeId);
                    // The nested folder was never reported as added itself, so each extension it
                    // collected is reported removed one by one.
                    foreach (var extension in node.GetAllExtensions())
                    {
                        _subFolderExtensions.Remove(extension);
                        _listener.OnRemoved(extension);
                    }
                }
                if (_unknownChildren.Contains(removeId))
                    _unknownChildren.Remove(removeId);
            }
        }

        private void AddChildren(IEnumerable<IObject> objs)
        {
            if (_isDisposed)
                return;
            foreach (var obj in objs)
            {
                // Skips a child that left the folder between the load request and this callback.
                if (_obj.Children.All(x => x.ObjectId != obj.Id))
                    continue;
                // Skips ids that are already tracked, so a repeated load cannot create a second
                // node or send a second OnAdded.
                if ((_childExtensions.Keys.Union(_childExtensionFolders.Keys).Union(_unknownChildren).Contains(obj.Id)))
                    continue;

                // A nested folder is not reported itself; only the extensions it later reports
                // through this node's listener methods are.
                if (obj.Type.Name == "Extension")
                {
                    _childExtensions[obj.Id] = new ExtensionNode(obj, _repository, this);
                    _listener.OnAdded(obj.Id);
                }
                else if (obj.Type.Name == "Extension_folder")
                    _childExtensionFolders[obj.Id] = new ExtensionFolderNode(obj, _repository, _connectionListener,
                                                                             _dispatcher, this);
                else
                {
                    // Only forbidden unknown children are watched, so Notify can add them properly
                    // once they become accessible.
                    if (AccessCalculator.IsForbidden(obj.Source))
                        _repository.Subscribe(new[] {obj.Id}, this);
                    _unknownChildren.Add(obj.Id);
                }
            }
        }

        private IObjectsLoader CreateLoader()
        {
            return new ObjectsLoader(_repository, _connectionListener, _dispatcher);
        }

        void IObjectsListener.Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Materialised once because the ids are searched several times below.
            var idsList = ids as IList<Guid> ?? ids.ToList();

            if (idsList.Contains(_obj.Id))
                ReloadChildren();

            // Unknown children that this notification shows are no longer forbidden are promoted
            // to real children.
            var updatedObjects = idsList.Intersect(_unknownChildren).Select(x => _repository.GetObject(x)).Where(x => !AccessCalculator.IsForbidden(x.Source)).ToList();
            if (updatedObjects.Any())
            {
                var updatedIds = updatedObjects.Select(x => x.Id).ToList();
                _repository.Unsubscribe(updatedIds, this);
                // Removed before AddChildren, whose tracked-id check would otherwise skip them.
                _unknownChildren.RemoveWhere(updatedIds.Contains);
                AddChildren(updatedObjects);
            }
        }

        void IExtensionFolderNodeListener.OnAdded(Guid id)
        {
            if (_isDisposed)
                return;
            _listener.OnAdded(id);
            // Recorded so this folder can report the id as removed if the folder itself is removed
            // later.
            _subFolderExtensions.Add(id);
        }

        void IExtensionFolderNodeListener.OnRemoved(Guid id)
        {
            if (_isDisposed)
                return;
            _listener.OnRemoved(id);
            _subFolderExtensions.Remove(id);
        }

        void IExtensionFolderNodeListener.OnUpdated(Guid id)
        {
            if (_isDisposed)
                return;
            _listener.OnUpdated(id);
        }
    }
}
