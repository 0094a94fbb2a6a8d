/*
 * Loads and tracks the annotations of one document object through the projections repository.
 * ProcessObject finds the child folders of the annotations-folder type. ProcessFolder records each
 * folder's child ids and loads the remark objects that match the viewed version. Objects not yet
 * loaded are subscribed to, so Notify can carry on the work when the repository reports changes.
 * Known annotation ids, per-folder children and subscriptions are state shared by these methods,
 * and removals go through DeleteAnnotations. ObjectProcessed, FolderProcessed and RemarkProcessed
 * are hooks for subclasses.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.Xps.Annotations
{
    internal class AnnotationsBuilder : AnnotationsBuilderBase, IObjectsListener, IDispatchingListener
    {
        /// <summary>
        /// When false, only annotation ids are collected and no remark objects are loaded or
        /// processed.
        /// </summary>
        private readonly bool _loadAnnotationObjects;
        /// <summary>
        /// An empty sequence means no filter, so every child type of a folder counts as an
        /// annotation.
        /// </summary>
        private IEnumerable<int> _annotationTypesToLoad;
        protected readonly INType _folderType;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly DateTime _version;
        /// <summary>
        /// Holds every annotation id seen in folders, whether loaded or not. Its size is FullCount.
        /// </summary>
        private HashSet<Guid> _annotationIds { get; } = new HashSet<Guid>();
        /// <summary>
        /// Holds the last known children of each processed folder, keyed by folder id. It is used
        /// to find removed annotations when a folder or the current object changes.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IReadOnlyList<DChild>> _foldersChildren = new ConcurrentDictionary<Guid, IReadOnlyList<DChild>>();

        protected readonly HashSet<Guid> _subscriptions;

        /// <summary>
        /// When false, no new subscriptions are made for objects or folders, and Notify
        /// unsubscribes each loaded id it handles.
        /// </summary>
        protected bool _subscribe = true;

        public AnnotationsBuilder(
            IProjectionsRepository repository,
            IContextThreadDispatcher dispatcher,
            INObject current,
            IOnAnnotationLoadListener listener,
            DateTime version,
            bool loadAnnotationObjects)
            :base(repository, listener, current)
        {
            _loadAnnotationObjects = loadAnnotationObjects;
            _subscriptions = new HashSet<Guid>();
            _folderType = _repository.GetType("doc_remarksFolder");
            _dispatcher = dispatcher;
            _annotationTypesToLoad = Array.Empty<int>();
            // Stored as UTC so its Ticks are the same value used in CheckVersion and in the
            // version attribute keys.
            _version = version.ToUniversalTime();
        }

        public void SetAnnotationTypesFilter(IEnumerable<int> annotationTypesToLoad)
        {
            _annotationTypesToLoad = annotationTypesToLoad;
        }

        public override DateTime? CurrentVersion => _version;

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public override int FullCount => _annotationIds.Count;

        public override void DeleteAnnotations(IEnumerable<Guid> ids)
        {
            var toDelete = ids.Where(id => _loadedAnnotations.ContainsKey(id)).ToList();
            // The snapshot is taken before removal, so the completion call receives the state
            // before deletion together with the removed ids.
            var toDeleteToRestore = _loadedAnnotations.ToDictionary(x => x.Key, y => y.Value);
            foreach (var idToDelete in toDelete)
            {
                _loadedAnnotations.Remove(idToDelete);
            }
            // Only ids that were actually loaded are passed as deleted. Unknown ids are ignored.
            LoadAnnotationFromDatabaseCompleted(Array.Empty<AnnotationContainerWithAttributes>(), Array.Empty<AnnotationContainerWithAttributes>(), toDelete, toDeleteToRestore);
        }

        protected override void LoadPilotStoredAnnotations()
        {
            // Reports the loaded annotations as the prior state, with nothing added or deleted,
            // before walking the current object.
            LoadAnnotationFromDatabaseCompleted(Array.Empty<AnnotationContainerWithAttributes>(), Array.Empty<AnnotationContainerWithAttributes>(), new List<Guid>(), _loadedAnnotations);
            ProcessObject(_currentObject);
        }

        private void ProcessObject(INObject obj)
        {
            var folders = obj.Children.Where(x => x.TypeId == _folderType.Id).ToList();

            // The current object is subscribed whichever object is being processed, so changes to
            // its folder list reach Notify.
            if (_subscribe && !_subscriptions.Contains(_currentObject.Id))
            {
                Subscribe(_currentObject.Id);
            }

            // Only when the current object itself is processed, and is already subscribed, is it
            // checked for folders that went away.
            if (_subscriptions.Contains(obj.Id) && obj.Id == _currentObject.Id)
            {
                ReprocessCurrentObj(obj);
            }

            ObjectProcessed(folders);

            foreach (var folder in folders)
            {
                var folderObj = _repository.GetObject(folder.ObjectId);
                var subscribe = true;
                // A folder that is not loaded yet is subscribed, so Notify can process it once it
                // loads. A loaded folder without a version attribute makes ProcessFolder return
                // false and is not subscribed.
                if (folderObj.DataState == DataState.Loaded)
                {
                    subscribe = ProcessFolder(folderObj);
                }
                if (subscribe && _subscribe)
                {
                    Subscribe(folder.ObjectId);
                }
            }
        }

        private void ReprocessCurrentObj(INObject obj)
        {
            var idsToDelete = new List<Guid>();
            var foldersToDelete = new List<Guid>();
            foreach (var currentFolder in _foldersChildren)
            {
                var objFolder = obj.Children.FirstOrDefault(x => x.ObjectId == currentFolder.Key);
                // An ObjectId of Guid.Empty means no child of the object matched the stored
                // folder, so that folder's annotations are dropped.
                if (objFolder.ObjectId == Guid.Empty)
                {
                    var ids = currentFolder.Value.Select(x => x.ObjectId);
                    idsToDelete.AddRange(ids);
                    idsToDelete.ForEach(x => _annotationIds.Remove(x));
                    foldersToDelete.Add(currentFolder.Key);
                }
            }

            foreach (var folder in foldersToDelete)
            {
                // Folders are removed after the loop rather than while the dictionary is being
                // enumerated.
                _foldersChildren.TryRemove(folder, out _);
            }

            if (idsToDelete.Any())
            {
                DeleteAnnotations(idsToDelete);
                _listener.AnnotationIdListUpdated();
            }

            _currentObject = obj;
        }

        private bool ProcessFolder(IObject folderObj)
        {
            var version = folderObj.GetRemarksVersionAttributeUtc();

            // A folder without a version attribute is skipped, and its ids are not recorded.
            if (version == null)
            {
                return false;
            }

            var currentIds = _foldersChildren.ContainsKey(folderObj.Id)
                ? _foldersChildren[folderObj.Id].Select(r => r.ObjectId).ToArray()
                : Array.Empty<Guid>();
    
            // For example, with the filter {5}, children of types 5 and 7 keep only the type 5
            // ones. With an empty filter, both are kept.
            var children = folderObj.Children.Where(c => !_annotationTypesToLoad.Any() || _annotationTypesToLoad.Contains(c.TypeId)).Select(r => r.ObjectId).ToList();

            foreach (var id in children)
            {
                _annotationIds.Add(id);
            }

            // Ids recorded for this folder before but missing now are removed. For example,
            // previous {a,b,c} and now {a,c} deletes b.
            var ids = currentIds.Except(children).ToList();

            if (ids.Any())
            {
                foreach (var id in ids)
                {
                    _annotationIds.Remove(id);
                }
                DeleteAnnotations(ids);
            }

            _listener.AnnotationIdListUpdated();

            // Stores all the folder's children, not only those that pass the type filter.
            _foldersChildren[folderObj.Id] = folderObj.Children;

            if (!_loadAnnotationObjects)
            {
                return true;
            }

            var objectsToLoad = new List<IObject>();
            var objectsToSubscribe = new List<Guid>();
            foreach (var id in children)
            {
                var remarkObj = _repository.GetObject(id);

                // A loaded remark is kept only if it belongs to this version. An unloaded remark
                // is subscribed and counted as pending.
                if (remarkObj.DataState == DataState.Loaded)
                {
                    if (CheckVersion(remarkObj))
                    {
                        objectsToLoad.Add(remarkObj);
                    }
                }
                else
                {
                    objectsToSubscribe.Add(id);
                }
            }

            // The union of matching loaded ids and pending unloaded ids is what FolderProcessed
            // receives as this folder's outstanding remarks.
            var currentRemarks = objectsToLoad.Select(x => x.Id).Union(objectsToSubscribe);

            FolderProcessed(currentRemarks.ToList(), folderObj.Id);
            
            foreach (var id in objectsToSubscribe)
            {
                Subscribe(id);
            }

            if (objectsToLoad.Any())
            {
                ProcessRemarks(objectsToLoad, _version);
            }
            return true;
        }
        private bool CheckVersion(IObject remark)
        {
            // A remark matches if it has an attribute named "annotation" followed by the version
            // ticks, or if its markups_version array holds those ticks as a string. For example,
            // ticks 100 gives the key "annotation100".
            if (remark.Attributes.ContainsKey("annotation" + _version.Ticks))
            {
                return true;
            }
            var versionsObj = remark.Attributes.TryGetValue("markups_version", out var versions);
            return versionsObj && versions.ArrayValue != null && versions.ArrayValue.Contains(_version.Ticks.ToString());
        }

        #region extension points
        protected virtual void ObjectProcessed(List<DChild> folders) { }
        protected virtual void FolderProcessed(List<Guid> currentRemarks, Guid folderId) { }
        #endregion

        #region notify
        /// <summary>
        /// Ids without a subscription, or whose object is not loaded, are skipped. A loaded object
        /// is classified in this order: no view access, in the recycle bin or deleted marks it for
        /// removal; a folder is reprocessed; a folder child is added if its version matches;
        /// anything else reprocesses its Source object.
        /// </summary>
        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            var toDelete = new List<Guid>();
            foreach (var id in ids)
            {
                if (_subscriptions.Contains(id))
                {
                    var obj = _repository.GetObject(id);

                    if (obj.DataState != DataState.Loaded) continue;

                    if (!_subscribe)
                    {
                        // With subscriptions off, each id is dropped at its first loaded
                        // notification, so later changes to it are not received.
                        Unsubscribe(id);
                    }

                    var hasAccess = obj.CalcAccess(_repository).HasFlag(AccessLevel.View);
                    if (!hasAccess || obj.IsInRecycleBin || obj.IsDeleted)
                    {
                        toDelete.Add(obj.Id);
                    }
                    else if (obj.Type.Id == _folderType.Id)
                    {
                        ProcessFolder(obj);
                    }
                    else if (obj.Parent?.Type.Id == _folderType.Id)
                    {
                        if (CheckVersion(obj))
                        {
                            _annotationIds.Add(obj.Id);
                            _listener.AnnotationIdListUpdated();
                            ProcessRemarks(new List<IObject> { obj }, _version);
                        }
                    }
                    else
                    {
                        ProcessObject(obj.Source);
                    }
                }
            }

            // Deletions are collected and reported in a single call after all ids are handled.
            if (toDelete.Any())
            {
                DeleteAnnotations(toDelete);
            }
        }
        #endregion

        /// <summary>
        /// Does nothing here. Subclasses override it to track when remarks have been processed.
        /// </summary>
        protected override void RemarkProcessed(IObject remark)
        {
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
        #region IDisposable

        public override void Dispose()
        {
            // ToList copies the set, because Unsubscribe removes entries from it during the loop.
            foreach (var subscriptionId in _subscriptions.ToList())
            {
                Unsubscribe(subscriptionId);
            }
            _loadedAnnotations.Clear();
        }
        #endregion
    }
}
