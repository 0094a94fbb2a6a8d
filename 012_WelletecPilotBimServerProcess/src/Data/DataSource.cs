/*
 * Backend that talks to the server API: it serves metadata, types, user states and objects, turns
 * modifier changes into changesets, and passes server callbacks on to waiters and subscribers.
 * Apply uploads a changeset, deletes the local copies of its new files, registers a waiter and
 * sends the change. The server later calls NotifyChangeAsyncCompleted or NotifyChangeAsyncError,
 * which completes the task that WaitChangeSetAsync hands out for the same identity.
 * NotifyChangeSet forwards changed object ids to the Notifier, and NotifyMetadataChanged swaps in
 * new metadata and types. Every modifier it creates uses this instance as its backend, and many
 * interface members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.BimServer.Process.BimModelChecker;
using Welletec.Pilot.BimServer.Process.CollisionDetector;
using Welletec.Pilot.BimServer.Process.ObjectCreate;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;
using Welletec.Pilot.BimServer.Process.Remote;
using log4net;

namespace Welletec.Pilot.BimServer.Process.Data
{
    class DataSource : IDataSource, IBackend, IMessagesBackend, IModifierBackend, IRemoteApiListener
    {
        private readonly Notifier _objectNotifier = new Notifier();
        /// <summary>
        /// Maps changeset identities to tasks; Apply registers an entry and the two server
        /// callbacks complete it.
        /// </summary>
        private readonly TasksWaiter _waitHandler = new TasksWaiter();
        private readonly IServerApi _serverApi;
        private readonly IChangesetUploader _changesetUploader;
        private readonly IFileStorage _fileStorage;
        private readonly DPerson _person;
        /// <summary>
        /// Both are reassigned by NotifyMetadataChanged, so a dictionary returned earlier by
        /// GetTypes may since have been replaced.
        /// </summary>
        private INMetadata _metadata;
        private Dictionary<int, INType> _types;
        /// <summary>
        /// Built once in the constructor and kept for the life of the instance.
        /// </summary>
        private readonly ReadOnlyDictionary<Guid, INUserState> _userStates;

        public DataSource(IServerApi serverApi, DDatabaseInfo info, IChangesetUploader changesetUploader, IFileStorage fileStorage)
        {
            _serverApi = serverApi;
            _changesetUploader = changesetUploader;
            _fileStorage = fileStorage;
            _person = info.Person;

            _metadata = _serverApi.GetMetadata(info.MetadataVersion);
            // Types are keyed by Id; duplicate type ids or user state ids make ToDictionary throw
            // and the constructor fail.
            _types = _metadata.Types.ToDictionary(k => k.Id, v => v);

            _userStates = new ReadOnlyDictionary<Guid, INUserState>(_metadata.UserStates.ToDictionary(x => x.Id));
        }

        public Guid GetDatabaseId()
        {
            return _serverApi.GetDatabaseInfo().DatabaseId;
        }

        public IReadOnlyDictionary<int, INType> GetTypes()
        {
            return _types;
        }

        public IReadOnlyDictionary<Guid, INUserState> GetUserStates()
        {
            return _userStates;
        }

        public INPerson CurrentPerson()
        {
            return _person;
        }

        public INObject GetObject(Guid id)
        {
            // Returns null when the server returns no object for the id.
            return _serverApi.GetObjects(new[] { id }).FirstOrDefault();
        }

        /// <summary>
        /// Дождаться применения changeset'a
        /// </summary>
        public Task WaitChangeSetAsync(Guid identity)
        {
            // Only identities registered by Apply have a task; any other identity gives an already
            // faulted task instead of one that never completes.
            return _waitHandler.Get(identity);
        }

        /// <summary>        
        /// Применить набор изменений
        /// Параметры source, policy не используются</summary>
        public Guid Apply(IEnumerable<INChange> changes, ChangesetDataSource source = default, MergeChangePolicy mergePolicy = MergeChangePolicy.Deny, Guid? extensionId = null)
        {
            // The fresh identity ties the upload, the waiter and the server's completion callback
            // together, and it is returned to the caller for WaitChangeSetAsync.
            var identity = Guid.NewGuid();
            var changeset = new DChangesetData { Identity = identity };
            changeset.CreatorId = _person.Id;
            changeset.Changes.AddRange(changes.Select(x => x.Dto));

            // Запоминаем картинки в изменениях, чтобы отправить на сервер (там потом удалится, если не будут использоваться)
            var changeBinaries = new HashSet<Guid>(changeset.Changes.SelectMany(x=>x.GetNewFileIds()));

            // Example: with new files A and B in the changes, both ids are collected before this
            // upload and both local copies are deleted right after it; DeleteFile ignores ids the
            // storage does not track.
            _changesetUploader.Upload(changeset);

            // Пытаемся удалить только те файлы, которые отправили на сервер
            foreach (var file in changeBinaries)
            {
                _fileStorage.DeleteFile(file);
            }

            _waitHandler.WaitAsync(identity); // Перед apply необходимо подписаться, чтобы не потерять сообщение от сервера
            // Sent without awaiting; the result arrives later through NotifyChangeAsyncCompleted
            // or NotifyChangeAsyncError with this identity.
            _serverApi.ChangeAsync(changeset);
            return identity;
        }

        /// <summary>
        /// Get current metadata
        /// </summary>
        public INMetadata GetMetadata()
        {
            return _metadata;
        }

        /// <summary>
        /// Get type by name
        /// </summary>
        public INType GetType(string name)
        {
            // Deleted types are skipped; if two live types share a name, the first in dictionary
            // enumeration wins, and null means no match.
            return _types.Values.FirstOrDefault(t => t.IsDeleted == false && t.Name == name);
        }

        /// <summary>
        /// Get types by names
        /// </summary>
        public IEnumerable<INType> GetTypes(IEnumerable<string> names)
        {
            // Two non-deleted types with the same name make ToDictionary throw; names with no live
            // type are dropped, so the result can be shorter than the input and keeps the input's
            // order.
            var typesByName = _types.Values.Where(x => x.IsDeleted == false).ToDictionary(x => x.Name, y => y);
            return names.Where(x => typesByName.ContainsKey(x)).Select(x => typesByName[x]);
        }

        /// <summary>
        /// Get type by identity
        /// </summary>
        public INType GetType(int typeId)
        {
            // TryGetValue leaves type null for an unknown id, so null is returned.
            _types.TryGetValue(typeId, out INType type);
            return type;
        }

        /// <summary>
        /// Get bim objects modifier
        /// </summary>
        public IBimObjectModifier GetBimModifier()
        {
            // Each call builds a new Modifier over this backend with the default source and the
            // Deny policy, the same settings GetModifier, GetCollisionResultsModifier and
            // GetBimModelCheckModifier use; the wrapper also gets the file storage for file
            // content.
            var modifier = new Modifier(this, default(ChangesetDataSource), MergeChangePolicy.Deny, true);
            return new BimObjectModifier(modifier, this, _fileStorage);
        }

        /// <summary>
        /// Get object modifier
        /// </summary>
        public IModifier GetModifier()
        {
            return new Modifier(this, default(ChangesetDataSource), MergeChangePolicy.Deny, true);
        }

        public ICollisionModifier GetCollisionResultsModifier()
        {
            var modifier = new Modifier(this, default(ChangesetDataSource), MergeChangePolicy.Deny, true);
            return new CollisionModifier(modifier, this, _fileStorage);
        }

        public IBimModelCheckerModifier GetBimModelCheckModifier()
        {
            var modifier = new Modifier(this, default(ChangesetDataSource), MergeChangePolicy.Deny, true);
            return new BimModelCheckerModifier(modifier, this, _fileStorage);
        }

        /// <summary>
        /// Подписаться на изменения объектов
        /// </summary>
        public void Subscribe(IEnumerable<Guid> ids, IObjectChangeListener listener)
        {
            _objectNotifier.Subscribe(ids, listener);
        }

        /// <summary>
        /// Отписаться от изменений объектов
        /// </summary>
        public void Unsubscribe(IEnumerable<Guid> ids, IObjectChangeListener listener)
        {
            _objectNotifier.Unsubscribe(ids, listener);
        }

        /// <summary>
        /// Загружает объекты с сервера по id
        /// </summary>
        public IEnumerable<INObject> GetObjects(Guid[] ids)
        {
            return _serverApi.GetObjects(ids);
        }

        public void NotifyMetadataChanged(long version)
        {
            // Loads the metadata for the announced version and rebuilds the type map, so later
            // type lookups see the new types.
            _metadata = _serverApi.GetMetadata(version);
            _types = _metadata.Types.ToDictionary(k => k.Id, v => v);
        }

        public void NotifyChangeSet(DChangeset changeSet)
        {
            // Passes only the changed object ids to subscribers; the rest of the changeset is not
            // forwarded.
            _objectNotifier.Notify(changeSet.Changed);
        }

        public void NotifyChangeAsyncCompleted(DChangeset changeSet)
        {
            _waitHandler.Set(changeSet.Identity);
        }

        public void NotifyChangeAsyncError(Guid identity, ProtoExceptionInfo exception)
        {
            // Faults the waiting task with the deserialized server exception and then logs it; an
            // identity without a waiter only gets the log entry.
            _waitHandler.Set(identity, exception);
            LogManager.GetLogger(typeof(DataSource)).Error(ProtoExceptionInfo.Deserialize(exception));
        }

        /// <summary>
        /// Возвращает обработчик загрузки файлов с сервера, если таковой имеется
        /// </summary>
        public IFileStorageHandler GetFileStorageHandler()
        {
            // No handler exists here, so null is returned.
            return null;
        }

        /// <summary>
        /// This and the remaining interface members are not provided here and throw
        /// NotSupportedException on every call.
        /// </summary>
        public void CheckIsOnline(int personId)
        {
            throw new NotSupportedException();
        }

        public Task<INObject> GetObjectAsync(Guid id)
        {
            throw new NotSupportedException();
        }

        public Task<IReadOnlyCollection<int>> GetSubscribersAsync(INObject obj)
        {
            throw new NotSupportedException();
        }

        public IReadOnlyDictionary<int, INPerson> GetPeople()
        {
            throw new NotSupportedException();
        }

        public IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits()
        {
            throw new NotSupportedException();
        }

        public IObjectSecurity GetObjectSecurity()
        {
            throw new NotSupportedException();
        }

        public IReadOnlyCollection<int> GetSubscribers(INObject obj)
        {
            throw new NotSupportedException();
        }

        public void Apply(DPersonUpdateInfo updateInfo)
        {
            throw new NotSupportedException();
        }

        public void Apply(DOrganisationUnitUpdateInfo updateInfo)
        {
            throw new NotSupportedException();
        }

        public INSettings GetPersonalSettings()
        {
            throw new NotSupportedException();
        }

        public INSettings GetCommonSettings()
        {
            throw new NotSupportedException();
        }

        public void ChangeSettings(INSettingsChange change)
        {
            throw new NotSupportedException();
        }

        public void SendMessage(INMessage message)
        {
            throw new NotSupportedException();
        }

        public void LoadChatMembers(Guid chatId, IResultListener<INChatMember> chatMembersListener)
        {
            throw new NotSupportedException();
        }

        public void TypingMessage(Guid chatId)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<INHistoryItem>> GetHistoryItemsAsync(IEnumerable<Guid> ids)
        {
            throw new NotSupportedException();
        }
    }
}
