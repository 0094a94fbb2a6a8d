/*
 * Shared core of the BIM watchers. It observes the repository's type stream and the per-object
 * streams, keeps every live subscription in one Subscriptions dictionary, and caches the BIM types
 * that derived watchers test against by name. A type notification refreshes the whole cache. An
 * object notification goes to the virtual ProcessObject. Errors from either stream go to the
 * exception listener. Without a repository, the queue, dictionary and type cache are never created
 * and SubscribedTypes stays false.
 */
using Welletec.Pilot.BimUtils.Tools;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Automation;
using ObjectState = Welletec.Pilot.DataClasses.ObjectState;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using IExceptionListener = Welletec.Pilot.Common.IExceptionListener;

namespace Welletec.Pilot.BimViewer.Data.ChangeWatcher
{
    class BimObjectChangeWatcherBase<TListener> : IBimObjectChangeWatcher<TListener>, IBimCoordinationModelTypeProvider, IBimModelPartTypeProvider, IDisposable, IObserver<IDataObject>, IObserver<IType>
        where TListener : class, IBimObjectChangeWatcherListener
    {
        /// <summary>
        /// Cached types, refreshed together by UpdateBimTypes. Every predicate compares by Name,
        /// not by reference.
        /// </summary>
        private IType _fileType;
        private IEnumerable<IType> _bimModelPartTypes;
        private IType _bimCoordinationModelType;
        private IType _bimCoordinationModelFolderType;
        private IType _bimShortcutType;
        private IType _bimCollisionJournalType;
        private IType _bimCollisionJournalFolderType;

        private IType _bimRemarkFolderType;
        /// <summary>
        /// Remark types keyed by name. IsRemarkType can check either a name or a numeric type Id
        /// against it.
        /// </summary>
        private IReadOnlyDictionary<string, IType> _bimRemarkTypesByName;
        private IType _bimRelationFolderType;
        private IType _bimRelationType;
        private bool _typesAreSet;
        private IExceptionListener _exceptionListener;

        protected readonly ParallelQueue<Guid> ParallelQueue;
        protected readonly IObjectsRepository Repository;
        /// <summary>
        /// Mostly keyed by object id. It also holds the type-stream subscription under a random
        /// Guid, so Unsubscribe() ends type updates as well.
        /// </summary>
        protected readonly ConcurrentDictionary<Guid, IDisposable> Subscriptions;

        protected TListener Listener { get; set; }

        public BimObjectChangeWatcherBase(IObjectsRepository repository, IExceptionListener exceptionListener)
        {
            Repository = repository;
            _exceptionListener = exceptionListener;
            if (Repository == null)
                return;
            ParallelQueue = new ParallelQueue<Guid>(ex => exceptionListener.HandleError(ex));

            var subscription = Repository.SubscribeTypes()?.Subscribe(this);
            // A fresh Guid cannot collide with an object id. The value may be null if
            // SubscribeTypes returns null, which is why Unsubscribe() disposes with ?..
            Subscriptions = new ConcurrentDictionary<Guid, IDisposable>(new[] { new KeyValuePair<Guid, IDisposable>(Guid.NewGuid(), subscription) });
        }

        public virtual void Subscribe(Guid objectId, TListener listener)
        {
            // Each call replaces Listener, so one watcher serves only the most recent listener.
            Listener = listener;

            if (Repository == null)
                return;
            var subscription = Repository.SubscribeObjects(new[] { objectId })
                .Subscribe(this);
            // Subscribing the same id twice keeps the first subscription and disposes the new one.
            if (!Subscriptions.TryAdd(objectId, subscription))
                subscription.Dispose();
        }

        public void TrySubscribe(Guid objectId)
        {
            if (!Subscriptions.ContainsKey(objectId))
            {
                var subscription = Repository.SubscribeObjects(new[] { objectId })
                    .Subscribe(this);
                Subscriptions.TryAdd(objectId, subscription);
            }
        }

        public void Unsubscribe()
        {
            // Works on a snapshot, so disposal runs over a fixed set before the dictionary is
            // cleared.
            foreach (var subscription in Subscriptions.ToList())
            {
                subscription.Value?.Dispose();
            }
            Subscriptions.Clear();
        }

        public void Unsubscribe(Guid objectId)
        {
            if (Subscriptions.TryRemove(objectId, out var subscription))
            {
                subscription.Dispose();
            }
        }

        public void OnNext(IDataObject value) => ProcessObject(value);

        /// <summary>
        /// The incoming type is ignored. Any type change reloads every cached type.
        /// </summary>
        public void OnNext(IType value) => UpdateBimTypes();

        public void OnError(Exception error) => _exceptionListener.HandleError(error);

        public void OnCompleted()
        {
        }

        public async Task AfterAll()
        {
            // Completes once the work queued for listeners has finished.
            await ParallelQueue.AfterAll();
        }

        public void Dispose()
        {
            // This also disposes the type subscription, so type refreshes stop too.
            Unsubscribe();
            ParallelQueue.Dispose();
            Listener = null;
            _exceptionListener = null;
        }

        protected virtual void ProcessObject(IDataObject dataObject)
        {

        }

        public bool IsDeletedOrForbidden(IDataObject dataObject)
        {
            // An object counts as unavailable when it is in the recycle bin, has a storage error
            // or a missing file, or is forbidden to the user.
            return dataObject.ObjectStateInfo.State == ObjectState.InRecycleBin
                || (int)dataObject.ObjectStateInfo.State == (int)ObjectState.StorageError
                || (int)dataObject.ObjectStateInfo.State == (int)ObjectState.FileNotFound
                || dataObject.IsForbidden();
        }

        protected void UpdateBimTypes()
        {
            if (Repository == null)
                return;

            // Types are looked up by their system names. For the collision journal types, the
            // predicates use ?., so a missing type gives null and never matches a named type.
            _fileType = Repository.GetType("File");
            _bimModelPartTypes = Repository
                .GetTypesByNames(BimUtils.BimSystemTypeNames.AllModelParts());
            _bimShortcutType = Repository.GetType("Shortcut_E67517F1-93F5-4756-B651-133B816D43C8");
            _bimCoordinationModelType = Repository.GetType("bim_coordinationModel");
            _bimCoordinationModelFolderType = Repository.GetType("bim_modelPartFolder");
            _bimRemarkFolderType = Repository.GetType("bim_modelRemarksFolder");
            _bimRemarkTypesByName = Repository.GetRemarksTypesByName();
            _bimRelationType = Repository.GetType("bim_relationProxy");
            _bimRelationFolderType = Repository.GetType("bim_relationProxyFolder");
            _bimCollisionJournalType = Repository.GetType("bim_clashDetectionJournal");
            _bimCollisionJournalFolderType = Repository.GetType("bim_modelCheckerJournalsFolder");
			
			// Set only after the first full read. Later calls refresh the types but do not reset
			// the flag.
			_typesAreSet = true;
        }

        public bool IsValidModelPartType(IType type)
        {
            // A valid model part object is a relation, a remark, either of their folders, or a
            // file.
            if (!IsRelationType(type) && !IsRelationFolderType(type) && !IsRemarkType(type) && !IsRemarkFolderType(type) && !IsFileType(type))
                return false;
            return true;
        }

        public bool IsRelationType(IType type)
        {
            return _bimRelationType.Name == type.Name;
        }

        public bool IsRelationFolderType(IType type)
        {
            return _bimRelationFolderType.Name == type.Name;
        }

        public bool IsRemarkType(IType type)
        {
            return _bimRemarkTypesByName.ContainsKey(type.Name);
        }

        public bool IsRemarkType(int type)
        {
            return _bimRemarkTypesByName.Values.Any(x => x.Id == type);
        }

        public bool IsRemarkFolderType(IType type)
        {
            return _bimRemarkFolderType.Name == type.Name;
        }

        public bool IsValidCoordinationModelType(IType type)
        {
            // A valid coordination model object is a model part folder, a coordination model, any
            // model part type, or a shortcut.
            if (!IsCoordinationModelFolderType(type) && !IsCoordinationModelType(type) && !IsModelPartType(type) && !IsShortcutType(type))
                return false;
            return true;
        }

        public bool IsShortcutType(IType type)
        {
            return _bimShortcutType.Name == type.Name;
        }

        public bool IsCoordinationModelType(IType type)
        {
            return _bimCoordinationModelType.Name == type.Name;
        }

        public bool IsCoordinationModelFolderType(IType type)
        {
            return _bimCoordinationModelFolderType.Name == type.Name;
        }

        public bool IsCollisionJournalFolderType(IType type)
        {
            return _bimCollisionJournalFolderType?.Name == type.Name;
        }

        public bool IsCollisionJournalType(IType type)
        {
            return _bimCollisionJournalType?.Name == type.Name;
        }

        public bool IsModelPartType(IType type)
        {
            return _bimModelPartTypes.Any(x => x.Name == type.Name);
        }

        public IType GetCoordinationModelFolderType()
        {
            return _bimCoordinationModelFolderType;
        }

        public bool IsFileType(IType type)
        {
            return _fileType.Name == type.Name;
        }

        public bool SubscribedTypes()
        {
            return _typesAreSet;
        }
    }
}
