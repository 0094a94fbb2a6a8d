/*
 * Loads the remarks of one panorama photo for a fixed snapshot version and keeps them current
 * through repository subscriptions. Process subscribes to the panorama and loads each child folder
 * of the remarks-folder type. For each folder whose remark version equals the snapshot version, it
 * loads every child remark and subscribes to each remark and folder it keeps. Visible remarks are
 * recorded as annotations and reported to the listener, while remarks without view rights, in the
 * recycle bin or permanently deleted are dropped and reported as deleted. All listener calls go
 * through the dispatcher, the loader itself observes every subscription, and Dispose ends them.
 */
using Welletec.Pilot.Camera360.Extensions;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;
using DataState = Welletec.Pilot.ProjectionsRepository.DataState;
using ObjectState = Welletec.Pilot.DataClasses.ObjectState;

namespace Welletec.Pilot.Camera360.Panorama
{
    internal class PanoramaRemarksLoader : IPanoramaRemarksLoader, IDisposable, IObserver<IDataObject>
    {
        private IDataObject _panorama360Object;
        private readonly IObjectsRepository _repository;
        private readonly IPanoramaRemarkChangeListener _listener;
        private readonly DateTime _version;
        private readonly IType _folderType;
        /// <summary>
        /// Keyed by object id, so each panorama, folder or remark is observed once however often
        /// Process runs.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IDisposable> _subscriptions;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Annotations of the remarks currently shown, keyed by remark id; SetAnotation also writes
        /// here.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, XpsAnnotation> _loadedAnnotations;
        public PanoramaRemarksLoader(IDataObject panorama360Object, IObjectsRepository repository, IContextThreadDispatcher dispatcher, IPanoramaRemarkChangeListener listener, DateTime snapshotVersionUtc)
        {
            _dispatcher = dispatcher;
            _loadedAnnotations = new ConcurrentDictionary<Guid, XpsAnnotation>();
            _listener = listener;
            _version = snapshotVersionUtc;
            _panorama360Object = panorama360Object;
            _repository = repository;
            // Looked up once by name; its Id is what child folders and remark parents are compared
            // against.
            _folderType = _repository.GetType("photo360_remarksFolder");
            _subscriptions = new ConcurrentDictionary<Guid, IDisposable>();
        }

        public async Task Process()
        {
            Subscribe(_panorama360Object.Id);
            // TypesByChildren pairs child id with child type id, so this keeps only children of
            // the remarks-folder type.
            var folders = _panorama360Object.TypesByChildren.Where(x => x.Value == _folderType.Id).ToList();
            foreach (var folder in folders)
            {
                var folderObj = await _repository.LoadObjectAsync(folder.Key);
                // A folder is watched only when its version matched; other folders get no
                // subscription.
                if (await ProcessFolder(folderObj))
                    Subscribe(folder.Key);
            }
        }

        private async Task<bool> ProcessFolder(IDataObject folderObj)
        {
            var folderVersion = folderObj.GetRemarkVersionDateUtc();
            // For example, a folder stamped with another remark version, or any folder while the
            // panorama has no actual file snapshot, returns false and none of its remarks load.
            if (_panorama360Object.ActualFileSnapshot == null || folderVersion == null
                                                              || folderVersion != _version)
                return false;

            // Every child of the folder is treated as a remark, whatever its type.
            var remarks = folderObj.TypesByChildren.Select(r => r.Key).ToList();
            foreach (var remark in remarks)
            {
                var remarkObj = await _repository.LoadObjectAsync(remark);
                var isDeleted = ProcessDelete(remarkObj);
                if (!isDeleted)
                {
                    ProcessRemark(remarkObj);
                    Subscribe(remark);
                }
            }

            return true;
        }

        private void ProcessRemark(IDataObject remark)
        {
            // Assigning by id replaces any earlier annotation for the same remark, so repeated
            // updates add no duplicates.
            var annotation = AnnotationCreator.CreateXpsAnnotationContainer(remark.Id, remark.Type.Id, "PointStickyNote", _repository.GetCurrentPerson(), _version);
            _loadedAnnotations[remark.Id] = annotation;

            // The listener is notified on the dispatcher's context instead of on the loading
            // continuation.
            _dispatcher.BeginInvoke(() => _listener.OnRemarkChanged(remark));
        }

        private bool ProcessDelete(IDataObject remark)
        {
            var currentPerson = _repository.GetCurrentPerson();
            var remarkPermitions =
                    _repository.GetCurrentAccess(remark.Id,
                        currentPerson.Id);
            // A remark stays only when the user can view it and it is neither in the recycle bin
            // nor permanently deleted.
            if (remarkPermitions.HasFlag(AccessLevel.View) 
                && (remark.ObjectStateInfo.State != ObjectState.InRecycleBin) && (remark.ObjectStateInfo.State != ObjectState.DeletedPermanently))
                return false;

            // Deletion is reported even when no annotation was stored for this id.
            DeleteAnnotation(remark.Id);

            return true;
        }

        private void DeleteAnnotation(Guid id)
        {
            _loadedAnnotations.TryRemove(id, out var value);
            _dispatcher.BeginInvoke(() => _listener.OnRemarkDeleted(id));
        }

        private void Subscribe(Guid id)
        {
            // The factory runs only for an id not yet present, so a repeat call keeps the existing
            // subscription.
            _subscriptions.GetOrAdd(id, _ => _repository.SubscribeObjects2(new[] { id }).Subscribe(this));
        }

        private void Unsubscribe(Guid id)
        {
            if (_subscriptions.TryRemove(id, out var subscription))
                subscription.Dispose();
        }

        /// <summary>
        /// Receives updates for the panorama, its folders and their remarks alike.
        /// </summary>
        public async void OnNext(IDataObject value)
        {
            // Updates whose data is not fully loaded are ignored.
            if (value.State != DataState.Loaded)
                return;

            // Each update is first checked for deletion; a deleted object is not processed further.
            if (ProcessDelete(value))
                return;
            var parent = await _repository.LoadObjectAsync(value.ParentId);
            // A folder update reruns the version check and its remarks; a child of a folder is a
            // remark; anything else is taken as the panorama, which replaces the stored object and
            // reruns Process.
            if (value.Type.Id == _folderType.Id)
                await ProcessFolder(value);
            else
                if (parent.Type.Id == _folderType.Id)
                ProcessRemark(value);
            else
            {
                _panorama360Object = value;
                // Rerunning Process subscribes only ids not already present.
                await Process();
            }
        }

        /// <summary>
        /// Errors and completion from subscriptions are ignored.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }

        /// <summary>
        /// Stores or replaces the annotation under its own id, the same key ProcessRemark uses.
        /// </summary>
        public void SetAnotation(XpsAnnotation annotation)
        {
            _loadedAnnotations[annotation.AnnotationId] = annotation;
        }

        public void Dispose()
        {
            // Ids that have a loaded annotation are unsubscribed, then every remaining
            // subscription, including the panorama and folders.
            foreach (var annotation in _loadedAnnotations)
            {
                Unsubscribe(annotation.Value.AnnotationId);
            }

            // Removing entries while looping is allowed because ConcurrentDictionary's Keys
            // returns a snapshot copy.
            foreach (var id in _subscriptions.Keys)
            {
                Unsubscribe(id);
            }

            _loadedAnnotations.Clear();
        }
    }
}
