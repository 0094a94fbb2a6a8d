/*
 * Wraps another IProjectionsRepository so that each call and each event subscription runs on the
 * thread owned by an IContextThreadDispatcher. Every member forwards unchanged to the inner
 * repository through one of two helpers: Execute for calls without a result, and Return for calls
 * that produce one, which captures the result in a closure and hands it back. When the caller is
 * already on the dispatcher thread the call runs inline; otherwise it goes through the
 * dispatcher's Invoke.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.Client;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client
{
    public class ProjectionsRepositoryDispatcher : IProjectionsRepository
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;

        /// <summary>
        /// Both dependencies are stored as given; the dispatcher's ThreadId is compared on every
        /// call.
        /// </summary>
        public ProjectionsRepositoryDispatcher(IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            _repository = repository;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Adding or removing a handler is itself marshalled, so changes made to the inner
        /// repository's handler list through this wrapper happen on the dispatcher thread.
        /// </summary>
        public event EventHandler Initialized
        {
            add => Execute(()=> _repository.Initialized += value);
            remove => Execute(() => _repository.Initialized -= value);
        }

        public event EventHandler<FileOperationProgressEventArgs> UploadProgress
        {
            add => Execute(() => _repository.UploadProgress += value);
            remove => Execute(() => _repository.UploadProgress -= value);
        }

        /// <summary>
        /// The only member not routed through Execute or Return: the flag is read on whatever
        /// thread asks for it.
        /// </summary>
        public bool IsInitialized => _repository.IsInitialized;

        public void Initialize()
        {
            Execute(() => _repository.Initialize());
        }

        /// <summary>
        /// Only the call is marshalled; if the inner repository returns a lazily evaluated
        /// sequence, enumerating it later happens on the caller's thread. The same holds for
        /// GetUserStates and GetObjects.
        /// </summary>
        public IEnumerable<INType> GetTypes(IEnumerable<int> ids)
        {
            return Return(() => _repository.GetTypes(ids));
        }

        public INType GetType(int id)
        {
            return Return(() => _repository.GetType(id));
        }

        public INType GetType(string name)
        {
            return Return(() => _repository.GetType(name));
        }

        public long GetMetadataVersion()
        {
            return Return(() => _repository.GetMetadataVersion());
        }

        public IDictionary<int, INType> GetTypes()
        {
            return Return(() => _repository.GetTypes());
        }

        public INUserState GetUserState(Guid id)
        {
            return Return(() => _repository.GetUserState(id));
        }

        public IEnumerable<INUserState> GetUserStates()
        {
            return Return(() => _repository.GetUserStates());
        }

        public IObject GetObject(Guid id)
        {
            return Return(() => _repository.GetObject(id));
        }

        public INPerson GetPerson(int id)
        {
            return Return(() => _repository.GetPerson(id));
        }

        public Guid GetDatabaseId()
        {
            return Return(() => _repository.GetDatabaseId());
        }

        public IReadOnlyDictionary<int, INPerson> GetPeople()
        {
            return Return(() => _repository.GetPeople());
        }

        public INPerson CurrentPerson()
        {
            return Return(() => _repository.CurrentPerson());
        }

        /// <summary>
        /// The Medium default belongs to this method's signature; a caller holding the object as
        /// IProjectionsRepository gets the interface's default instead, since optional values are
        /// fixed at compile time from the static type.
        /// </summary>
        public IEnumerable<IObject> GetObjects(IEnumerable<Guid> ids, OperationPriority priority = OperationPriority.Medium)
        {
            return Return(() => _repository.GetObjects(ids, priority));
        }

        public INOrganisationUnit GetOrganisationUnit(int id)
        {
            return Return(()=> _repository.GetOrganisationUnit(id));
        }

        public IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits()
        {
            return Return(() => _repository.GetOrganisationUnits());
        }

        public INPerson GetPersonOnOrganisationUnit(int id)
        {
            return Return(() => _repository.GetPersonOnOrganisationUnit(id));
        }

        public ISettings GetSettings(bool loadAll)
        {
            return Return(() => _repository.GetSettings(loadAll));
        }

        public void AddSearch(DSearchDefinition searchDefinition, ISearchListener listener)
        {
            Execute(() => _repository.AddSearch(searchDefinition, listener));
        }

        public void RemoveSearch(Guid searchDefinitionId)
        {
            Execute(() => _repository.RemoveSearch(searchDefinitionId));
        }

        public void ContentSearch(DSearchDefinition searchDefinition, ISearchListener listener)
        {
            Execute(() => _repository.ContentSearch(searchDefinition, listener));
        }

        public void GeometrySearch(DGeometrySearchDefinition searchDefinition, IGeometrySearchListener listener)
        {
            Execute(() => _repository.GeometrySearch(searchDefinition, listener));
        }

        public void RemoveNotificationFromLocalCache(IEnumerable<Guid> id)
        {
            Execute(() => _repository.RemoveNotificationFromLocalCache(id));
        }

        public void ClearNotificationsLocalCache()
        {
            Execute(() => _repository.ClearNotificationsLocalCache());
        }

        /// <summary>
        /// Subscribing and unsubscribing, for this and every listener type below, run on the
        /// dispatcher thread, the same thread as every other marshalled call.
        /// </summary>
        public void Subscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            Execute(() => _repository.Subscribe(ids, listener));
        }

        public void Unsubscribe(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            Execute(() => _repository.Unsubscribe(ids, listener));
        }

        public void Subscribe(IListener<INPerson> listener)
        {
            Execute(() => _repository.Subscribe(listener));
        }

        public void Unsubscribe(IListener<INPerson> listener)
        {
            Execute(() => _repository.Unsubscribe(listener));
        }

        public void Subscribe(IListener<INOrganisationUnit> listener)
        {
            Execute(() => _repository.Subscribe(listener));
        }

        public void Unsubscribe(IListener<INOrganisationUnit> listener)
        {
            Execute(() => _repository.Unsubscribe(listener));
        }

        public void Subscribe(IListener<INMetadata> listener)
        {
            Execute(() => _repository.Subscribe(listener));
        }

        public void Unsubscribe(IListener<INMetadata> listener)
        {
            Execute(() => _repository.Unsubscribe(listener));
        }

        public void Subscribe(IListener<INNotification> listener)
        {
            Execute(() => _repository.Subscribe(listener));
        }

        public void Unsubscribe(IListener<INNotification> listener)
        {
            Execute(() => _repository.Unsubscribe(listener));
        }

        public void Subscribe(IListener<NRestored> listener)
        {
            Execute(() => _repository.Subscribe(listener));
        }

        public void Unsubscribe(IListener<NRestored> listener)
        {
            Execute(() => _repository.Unsubscribe(listener));
        }

        public void Subscribe(IListener<INSettings> listener)
        {
            Execute(() => _repository.Subscribe(listener));
        }

        public void Unsubscribe(IListener<INSettings> listener)
        {
            Execute(() => _repository.Unsubscribe(listener));
        }

        public void Subscribe(Guid annotationId, IListener<Guid> objectsListener)
        {
            Execute(() => _repository.Subscribe(annotationId, objectsListener));
        }

        public void Unsubscribe(Guid annotationId, IListener<Guid> objectsListener)
        {
            Execute(() => _repository.Unsubscribe(annotationId, objectsListener));
        }

        public void UnsubscribeAll()
        {
            Execute(() => _repository.UnsubscribeAll());
        }

        public void GetAnnotationCorrespondenceHistory(Guid annotationId)
        {
            Execute(() => _repository.GetAnnotationCorrespondenceHistory(annotationId));
        }

        public void SetAnnotationCorrespondenceHistory(Guid annotationId, IEnumerable<Guid> historyIds)
        {
            Execute(() => _repository.SetAnnotationCorrespondenceHistory(annotationId, historyIds));
        }

        public void DeleteAnnotationCorrespondenceHistory(Guid annotationId)
        {
            Execute(() => _repository.DeleteAnnotationCorrespondenceHistory(annotationId));
        }

        /// <summary>
        /// The Apply overloads forward changes and new file body ids untouched; the wrapper adds no
        /// validation or batching, only the thread switch.
        /// </summary>
        public void Apply(Guid identity, IEnumerable<INChange> changes, IEnumerable<Guid> newFileBodies)
        {
            Execute(() => _repository.Apply(identity, changes, newFileBodies));
        }

        public void Apply(IEnumerable<INChange> changes, IEnumerable<Guid> newFileBodies)
        {
            Execute(() => _repository.Apply(changes, newFileBodies));
        }

        public void Apply(IEnumerable<INChange> changes)
        {
            Execute(() => _repository.Apply(changes));
        }

        public void Apply(DPersonUpdateInfo updateInfo)
        {
            Execute(() => _repository.Apply(updateInfo));
        }

        public void Apply(DOrganisationUnitUpdateInfo updateInfo)
        {
            Execute(() => _repository.Apply(updateInfo));
        }

        public void ChangeSettings(INSettingsChange change)
        {
            Execute(() => _repository.ChangeSettings(change));
        }

        public SynchronizationState GetSynchronizationState(Guid id)
        {
            return Return(() => _repository.GetSynchronizationState(id));
        }

        public void Discard(IEnumerable<INObject> change)
        {
            Execute(() => _repository.Discard(change));
        }

        public void LoadCleanableFileIds(Guid? rootId, ICleanableFileIdsListener listener)
        {
            Execute(() => _repository.LoadCleanableFileIds(rootId, listener));
        }

        /// <summary>
        /// result starts at default(T) and is assigned inside the action, then read right after
        /// Execute returns, so the value is correct only when Invoke has run the action by then;
        /// for example, GetDatabaseId would give Guid.Empty if the action had not run.
        /// </summary>
        private T Return<T>(Func<T> func)
        {
            var result = default(T);
            Execute(() => result = func());
            return result;
        }

        private void Execute(Action action)
        {
            // Running inline on the dispatcher thread keeps a call made from that thread from
            // being handed to Invoke; if Invoke waits for the action, that thread would otherwise
            // wait on itself.
            if (Thread.CurrentThread.ManagedThreadId == _dispatcher.ThreadId)
            {
                action();
                return;
            }

            // Execute adds no exception handling, so any error from the action surfaces however
            // Invoke reports it.
            _dispatcher.Invoke(action);
        }
    }
}
