/*
 * Exposes the client's projection repository, storage provider, reports provider, mounter and
 * asynchronous loader to plugins through IPluginProjectionsRepository. Most getters fetch an
 * internal object and turn it into its plugin-facing interface with Create(). Each subscription
 * creates an observable wrapper that is registered with one shared DisposableObjects and released
 * when the repository is disposed. The obsolete subscription methods pass the context dispatcher
 * to their wrappers, while the newer "2" variants pass null. Mounting loads the object, checks
 * that its type is mountable, and then picks a mount target. One callback-based repository call is
 * turned into a Task through a TaskCompletionSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.ReportsObserving;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.PluginObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Data;
using Welletec.Pilot.VirtualFileSystem;
using NType = Welletec.Pilot.Core.NType;
using IMounter = Welletec.Pilot.VirtualFileSystem.IMounter;
using MountTarget = Welletec.Pilot.VirtualFileSystem.MountTarget;
using ITaskMessage = Welletec.Pilot.SDK.ITaskMessage;
using PluginDataReportItem = Welletec.Pilot.PluginObjects.CrossDomainObjects.PluginDataReportItem;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// Implements the plugin contract as a stateless facade. The only state it owns is the logger
    /// and the collection of observables it has handed out.
    /// </summary>
    public class PluginObjectsRepository : IPluginProjectionsRepository
    {
        private readonly IProjectionsRepository _repository;
        private readonly IStorageDataObjectProvider _storage;
        private readonly IMounter _mounter;
        private readonly IReportsProvider _reportsProvider;
        private readonly IConnectionListener _connectionListener;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Unlike the other dependencies, this one is stored without a null check. LoadObjectAsync,
        /// LoadObjectsAsync and GetPositionAccessAsync dereference it, so those methods need a
        /// non-null loader.
        /// </summary>
        private readonly IAsyncObjectLoader _loader;
        private readonly ILog _logger = LogManager.GetLogger(typeof(PluginObjectsRepository));
        /// <summary>
        /// Collects every observable returned by the Subscribe methods and GetHistoryItems. What
        /// Add returns is what callers receive, so each handed-out observable is also tracked for
        /// Dispose.
        /// </summary>
        private readonly DisposableObjects _disposable = new DisposableObjects();

        public PluginObjectsRepository(IProjectionsRepository repository, IStorageDataObjectProvider storage, IMounter mounter, 
            IReportsProvider reportsProvider, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher, IAsyncObjectLoader loader)
        {
            // Each dependency except loader is validated here, so a null one fails at construction
            // rather than on first use.
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
            _mounter = mounter ?? throw new ArgumentNullException(nameof(mounter));
            _reportsProvider = reportsProvider ?? throw new ArgumentNullException(nameof(reportsProvider));
            _connectionListener = connectionListener ?? throw new ArgumentNullException(nameof(connectionListener));
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            _loader = loader;
        }

        public IDataObject GetRootObject()
        {
            // The root is not special-cased. It is looked up like any other object, using the
            // well-known DObject.RootId.
            return _repository.GetObject(DObject.RootId).Create();
        }

        public IDataObject GetObject(Guid id)
        {
            return _repository.GetObject(id).Create();
        }

        public IEnumerable<IDataObject> GetObjects(IEnumerable<Guid> ids)
        {
            // Loads with no listener and the lowest priority. ToList converts every result once,
            // at call time, rather than lazily on each enumeration.
            return _repository.GetObjects(ids, null, OperationPriority.Min).Select(o => o.Create()).ToList();
        }

        public T GetServerCommandProxy<T>() where T : class
        {
            return _repository.GetServerCommandProxy<T>();
        }

        public T GetServerCommandProxy<T>(string commandProcessorName) where T : class
        {
            return _repository.GetServerCommandProxy<T>(commandProcessorName);
        }

        public async Task<ServerCommandRequestResult> InvokeServerCommandAsync(string commandName, byte[] data)
        {
            var result = await _repository.InvokeServerCommandAsync(commandName, data);
            // The repository's result code is cast to the SDK's ServerCommandResult enum by its
            // numeric value. The payload bytes are passed through unchanged.
            return new ServerCommandRequestResult(result.Data, (ServerCommandResult)result.Result);
        }

#pragma warning disable 0618
        [Obsolete]
        public ITaskObject GetTask(Guid id)
        {
            return _repository.GetObject(id).Create().ToTaskObject();
        }

        [Obsolete]
        public IEnumerable<ITaskObject> GetTasks(IEnumerable<Guid> ids)
        {
            return _repository.GetObjects(ids, null, OperationPriority.Min).Select(o => o.Create().ToTaskObject()).ToList();
        }
#pragma warning restore 0618

        public IPerson GetPerson(int id)
        {
            return _repository.GetPerson(id).Create();
        }

        public IPerson GetCurrentPerson()
        {
            return _repository.CurrentPerson().Create();
        }

        public async Task<IDataObject> LoadObjectAsync(Guid id)
        {
            // Unlike GetObject, this goes through the injected asynchronous loader instead of
            // reading _repository directly.
            var result = await _loader.LoadAsync(id);
            return result.Create();
        }

        public async Task<IDataObject[]> LoadObjectsAsync(Guid[] ids)
        {
            var loadResult = await _loader.LoadAsync(ids);
            return loadResult.Select(x => x.Create()).ToArray();
        }

        public IEnumerable<IPerson> GetPeople()
        {
            // The people map's values are projected, so results follow the map's value order and
            // keys are dropped.
            return _repository.GetPeople().Values.Select(p => p.Create()).ToList();
        }

        public IType GetType(int id)
        {
            return _repository.GetType(id).Create();
        }

        public IType GetType(string name)
        {
            return _repository.GetType(name).Create();
        }

        public IEnumerable<IType> GetTypes()
        {
            // Values are copied to an array before projection, so the conversion works on a
            // snapshot of the types map taken at call time.
            return _repository.GetTypes().Values.ToArray().Select(t => t.Create()).ToList();
        }

        public IEnumerable<IUserState> GetUserStates()
        {
            return _repository.GetUserStates().Select(x => x.Create()).ToList();
        }

        public IEnumerable<IUserStateMachine> GetUserStateMachines()
        {
            // State machines come from the metadata object rather than from a dedicated repository
            // getter.
            return _repository.GetMetadata().StateMachines.Select(x => x.Create()).ToList();
        }

        public IEnumerable<IReportItem> GetReportItems()
        {
            // Report items come from the reports provider, not from the projection repository.
            return _reportsProvider.GetAllReports().Select(x => x.Create()).ToList();
        }

        public IOrganisationUnit GetOrganisationUnit(int id)
        {
            return _repository.GetOrganisationUnit(id).Create();
        }

        public AccessLevel GetCurrentAccess(Guid objectId, int personId)
        {
            var security = _repository.GetObjectSecurity();
            var obj = _repository.GetObject(objectId);
            var person = _repository.GetPerson(personId);
            // Blocks the calling thread until the access level is computed.
            // GetAwaiter().GetResult() rethrows the original exception rather than an
            // AggregateException.
            return security.CalcAccessAsync(obj.Source, AccessSubject.ByPerson(person)).GetAwaiter().GetResult();
        }

        public async Task<AccessLevel> GetPositionAccessAsync(Guid objectId, int positionId)
        {
            var security = _repository.GetObjectSecurity();
            var obj = await _loader.LoadAsync(objectId);
            // Access for a position is computed from the position id together with the full
            // organisation-unit map read from the repository at that moment.
            return await security.CalcAccessAsync(obj.Source, AccessSubject.ByPosition(positionId, _repository.GetOrganisationUnits()));
        }

        public IObservable<IPerson> SubscribePeople2()
        {
            // The "2" subscriptions pass null where their obsolete counterparts pass _dispatcher.
            // That is the only difference between the two families.
            return _disposable.Add(new ObservablePerson(_repository, null));
        }

        public IObservable<IDataObject> SubscribeObjects2(Guid[] ids)
        {
            return _disposable.Add(new ObservableDataObject(_repository, ids, null));
        }

        public IObservable<IType> SubscribeTypes2()
        {
            return _disposable.Add(new ObservableType(_repository, null));
        }

        public IObservable<IOrganisationUnit> SubscribeOrganisationUnit2()
        {
            return _disposable.Add(new ObservableOrganisation(_repository, null));
        }
        public IObservable<INotification> SubscribeNotification2(NotificationKind kind)
        {
            return _disposable.Add(new ObservableNotification(_repository, kind, null));
        }

        public string GetStoragePath()
        {
            return _storage.GetStoragePath();
        }

        public string GetStoragePath(Guid objId)
        {
            return _storage.GetStoragePath(objId);
        }

        public IEnumerable<IStorageDataObject> GetStorageObjects(IEnumerable<string> paths)
        {
            // Makes one GetStorageItem call per path, in input order. The list is materialized, so
            // every lookup happens before this method returns.
            return paths.Select(x => _storage.GetStorageItem(x)).ToList();
        }

        public IEnumerable<IOrganisationUnit> GetOrganisationUnit()
        {
            return _repository.GetOrganisationUnits().Values.Select(ou => ou.Create()).ToList();
        }

        [Obsolete]
        public IObservable<IOrganisationUnit> SubscribeOrganisationUnit()
        {
            return _disposable.Add(new ObservableOrganisation(_repository, _dispatcher));
        }

        [Obsolete]
        public IObservable<IDataObject> SubscribeObjects(IEnumerable<Guid> ids)
        {
            return _disposable.Add(new ObservableDataObject(_repository, ids, _dispatcher));
        }

        [Obsolete]
        public IObservable<IPerson> Subscribe()
        {
            return _disposable.Add(new ObservablePerson(_repository, _dispatcher));
        }

        [Obsolete]
        public IObservable<IType> SubscribeTypes()
        {
            return _disposable.Add(new ObservableType(_repository, _dispatcher));
        }

        [Obsolete]
        public IObservable<IWorkflowObject> SubscribeWorkflow(IEnumerable<Guid> ids)
        {
            // Always throws, whatever ids are given. The same holds for SubscribeStageObjects and
            // SubscribeTaskMessages.
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public IObservable<IStageObject> SubscribeStageObjects(IEnumerable<Guid> ids)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public IObservable<INotification> SubscribeNotification(NotificationKind kind)
        {
            return _disposable.Add(new ObservableNotification(_repository, kind, _dispatcher));
        }

        [Obsolete]
        public IObservable<ITaskObject> SubscribeTasks(IEnumerable<Guid> ids)
        {
            return _disposable.Add(new ObservableTaskObject(_repository, _dispatcher, ids));
        }

        public IObservable<ITaskMessage> SubscribeTaskMessages(IEnumerable<Guid> ids)
        {
            throw new NotSupportedException();
        }

        public IObservable<IHistoryItem> GetHistoryItems(IEnumerable<Guid> ids)
        {
            // History observables take no dispatcher argument, but they are still tracked for
            // disposal.
            return _disposable.Add(new ObservableHistoryObject(_repository, ids));
        }

        public void SubscribeCustomNotifications<T>(string name, object listener)
        {
            // Pure forwarding. To unsubscribe, a caller passes the same type argument, name and
            // listener to UnsubscribeCustomNotifications.
            _repository.SubscribeCustomNotifications<T>(name, listener);
        }

        public void UnsubscribeCustomNotifications<T>(string name, object listener)
        {
            _repository.UnsubscribeCustomNotifications<T>(name, listener);
        }

        public T CreateCustomNotificationProxy<T>(string name) where T : class
        {
            return _repository.CreateCustomNotificationProxy<T>(name);
        }
        
        public async Task<IReadOnlyList<IChatMessage>> LoadMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber)
        {
            // The awaited messages are converted and copied into a new List, which satisfies the
            // IReadOnlyList return type.
            return new List<IChatMessage>(
                (await _repository.LoadMessagesAsync(chatId, dateFromUtc, dateToUtc, maxNumber))
                .Select(x => x.Create()));
        }

        public async Task<IReadOnlyList<IChatMember>> LoadChatMembersAsync(Guid chatId, DateTime dateFromUtc)
        {
            return new List<IChatMember>(
                (await _repository.LoadMembersAsync(chatId, dateFromUtc))
                .Select(x => x.Create()));
        }

        public async Task<IChat> LoadChatAsync(Guid id)
        {
            var result = await _repository.LoadChatAsync(id);
            // Only the Chat part of the load result reaches the plugin; any other data the result
            // carries is dropped.
            return result.Chat.Create();
        }

        public Task<IEnumerable<Guid>> LoadCleanableFileIds()
        {
            // RunContinuationsAsynchronously keeps the awaiting code from running inline inside
            // Listener.UpdateCleanableFileIds, on whatever thread the repository uses to call the
            // listener.
            var tcs = new TaskCompletionSource<IEnumerable<Guid>>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The returned task completes only when the repository invokes the listener. If it
            // never does, awaiting callers wait indefinitely.
            _repository.LoadCleanableFileIds(null, new Listener(tcs));
            return tcs.Task;
        }

        /// <summary>
        /// Bridges the callback interface to the task created in LoadCleanableFileIds. One instance
        /// exists per call.
        /// </summary>
        class Listener : ICleanableFileIdsListener
        {
            private readonly TaskCompletionSource<IEnumerable<Guid>> _tcs;
            public Listener(TaskCompletionSource<IEnumerable<Guid>> tcs)
            {
                _tcs = tcs;
            }

            public void UpdateCleanableFileIds(IEnumerable<Guid> fileIds)
            {
                // TaskCompletionSource.SetResult throws InvalidOperationException if it is reached
                // a second time, so this listener expects a single callback.
                _tcs.SetResult(fileIds);
            }
        }

        /// <summary>
        /// With the default skipObjectRelated = true, the flag is forwarded as true unless the
        /// caller opts out.
        /// </summary>
        public async Task<IReadOnlyList<IChatInfo>> LoadChatsAsync(DateTime next, int count, bool skipObjectRelated = true)
        {
            return new List<IChatInfo>(
                (await _repository.LoadChatsAsync(next, count, skipObjectRelated))
                .Select(x => x.Create()));
        }

        public IObservable<IChatInfo> SubscribeChats()
        {
            // Chat subscriptions are tracked like the others, and they always receive the
            // dispatcher.
            return _disposable.Add(new ObservableChat(_repository, _dispatcher));
        }

        public IObservable<IChatMessage> SubscribeChatMessages()
        {
            return _disposable.Add(new ObservableChatMessage(_repository, _dispatcher));
        }

        public async Task CreateExternalTaskAsync(Guid id, string type, Guid? sourceId, Guid? objectId, Guid? projectId, Guid? groupId, int initiatorId,
            DateTime dateCreated, byte[] taskData)
        {
            // Copies the parameters one-to-one into a DExternalTask. No validation or defaulting
            // happens here.
            await _repository.CreateExternalTaskAsync(new DExternalTask
            {
                Id = id,
                Type = type,
                SourceId = sourceId,
                ObjectId = objectId,
                ProjectId = projectId,
                GroupId = groupId,
                InitiatorId = initiatorId,
                DateCreated = dateCreated,
                TaskData = taskData
            });
        }
        
        public async Task CancelTaskAsync(Guid id)
        {
            await _repository.CancelTaskAsync(id);
        }
        
        public void SendMessage(IChatMessage message)
        {
            // Converts the plugin message into the repository's own message form before sending.
            // Sending itself is fire-and-forget, with no task to await.
            var xmessage = message.Convert();
            _repository.SendMessage(xmessage);
        }

        public Guid GetDatabaseId()
        {
            return _repository.GetDatabaseId();
        }

        public void Dispose()
        {
            // Disposes every observable handed out so far, from both the current and the obsolete
            // subscription methods.
            _disposable.Dispose();
        }

        /// <summary>
        /// Returns without waiting, for the load completes on the dispatcher's thread, which the
        /// caller may be on; a failed mount is logged.
        /// </summary>
        public void Mount(Guid objId)
        {
            // The continuation runs only if MountAsync faults. t.Exception is the
            // AggregateException wrapping the error, so a cancelled or successful mount logs
            // nothing.
            MountAsync(objId).ContinueWith(t => _logger.Error($"Unable to mount object {objId}", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        public async Task MountAsync(Guid objId)
        {
            // Creates a fresh loader with the lowest priority on each call rather than using the
            // injected _loader.
            var loader = new AsyncObjectLoader(_repository, _connectionListener, _dispatcher, OperationPriority.Min);
            var objectToMount = await loader.LoadAsync(objId);
            // A non-mountable type stops the mount before the mounter is touched. When reached
            // through Mount, this exception ends up in the error log.
            if (!objectToMount.Type.IsMountable)
            {
                throw new InvalidOperationException(
                    $"Unable to mount object {objId} because type {objectToMount.Type.Name} is not mountable");
            }

            // ECM document types are mounted into the ECM library; every other mountable type goes
            // to storage.
            MountTarget target = objectToMount.Type.IsEcmDocument() ? MountTarget.EcmLibrary : MountTarget.Storage;
            await _mounter.MountAsync(objId, target, new List<Guid>(), DateTime.MinValue);
        }
    }
}
