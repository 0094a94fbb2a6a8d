using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.ActionsLogger;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Rules;
using Welletec.Pilot.Server.ServerCommandApi;
using Welletec.Pilot.ServerExtensions.SDK;
using Welletec.Pilot.Transport;
using log4net;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// The main document API of one client session. Every call acts for the person the session's
    /// authentication object logged in (_auth.Person) and in that session's database
    /// (_auth.DatabaseName); results of changes and searches also go to the client through the
    /// session callback.
    /// </summary>
    internal class ServerObject : IServerAsyncApi, IAsyncDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ServerObject));

        private readonly IDatabaseManager _databaseManager;
        private readonly ICallbackPool _callbackPool;
        private readonly IPersonNotifierRegistry _notifier;
        private readonly IClosableServerCallback _callback;
        private readonly IAdminCallbackPool _adminCallbackPool;
        private readonly IAuthenticationObject _auth;
        private readonly IDatabaseLogicFactory _databaseLogicFactory;
        private readonly IRulesCollection _rulesCollection;
        private readonly IMetricsEventsInvoker _metricsEvents;
        private readonly HashSet<EventKind> _ignoreUserActionsLogging;
        private readonly ChangesetProcessorFactory _processorFactory = new ChangesetProcessorFactory();
        private readonly object _locker = new object();
        private readonly System.Threading.SemaphoreSlim _processorLock = new System.Threading.SemaphoreSlim(1, 1);

        /// <summary>
        /// Built on the first call that needs it (OpenDatabaseAsync or a change); it also registers
        /// the session callback with the person notifier.
        /// </summary>
        private IChangesetProcessor _processor;
        private bool _callbackRegistered;
        private volatile bool _isDisposed;

        /// <summary>
        /// Searches and custom notification subscriptions made by this session; only these can be
        /// removed through this session, and all are dropped when it is disposed.
        /// </summary>
        private readonly HashSet<Guid> _searches = new HashSet<Guid>();
        private readonly HashSet<string> _customNotifications = new HashSet<string>();

        public ServerObject(IDatabaseManager databaseManager,
            ICallbackPool callbackPool,
            IPersonNotifierRegistry notifier,
            IClosableServerCallback callback,
            IAdminCallbackPool adminCallbackPool,
            IAuthenticationObject auth,
            IDatabaseLogicFactory databaseLogicFactory,
            IRulesCollection rulesCollection,
            IMetricsEventsInvoker metricsEvents,
            HashSet<EventKind> ignoreUserActionsLogging)
        {
            _databaseManager = databaseManager;
            _callbackPool = callbackPool;
            _notifier = notifier;
            _callback = callback;
            _adminCallbackPool = adminCallbackPool;
            _auth = auth ?? throw new ArgumentNullException(nameof(auth));
            _databaseLogicFactory = databaseLogicFactory;
            _rulesCollection = rulesCollection;
            _metricsEvents = metricsEvents;
            _ignoreUserActionsLogging = ignoreUserActionsLogging ?? new HashSet<EventKind>();
        }

        #region session helpers

        /// <summary>
        /// The logged-in person of this session; a session without one is refused.
        /// </summary>
        private DPerson Person
        {
            get
            {
                if (_isDisposed)
                    throw new ObjectDisposedException(nameof(ServerObject));
                var person = _auth.Person;
                if (person == null || string.IsNullOrEmpty(_auth.DatabaseName))
                    throw new PilotServerAccessDeniedException("The session is not logged in to a database");
                return person;
            }
        }

        /// <summary>
        /// The session's database and a logic bound to it, after checking the session is logged in
        /// and its person is still an active member of that database.
        /// </summary>
        private (IDatabase database, IDatabaseLogic logic, DPerson person) GetDatabase()
        {
            var person = Person;
            var database = _databaseManager.GetDatabase(_auth.DatabaseName);
            if (database == null)
                throw new PilotServerNotFoundException($"Database {_auth.DatabaseName} not found");
            if (!database.People.TryGetValue(person.Id, out var current) || current.IsDeleted)
                throw new PilotServerAccessDeniedException($"Person {person.Id} has no access to database {database.Name}");
            return (database, _databaseLogicFactory.Create(database), person);
        }

        private string IpAddress => _auth.EndPoint?.Address.ToString();

        /// <summary>
        /// Registers the session callback for database notifications and the per-person notifier
        /// (through the changeset processor) once per session.
        /// </summary>
        private async Task<IChangesetProcessor> EnsureRegisteredAsync(IDatabase database)
        {
            // One processor a session: concurrent first calls wait here, so the person notifier
            // gets the session callback once.
            await _processorLock.WaitAsync();
            try
            {
                if (_isDisposed)
                    throw new ObjectDisposedException(nameof(ServerObject));

                if (!_callbackRegistered)
                {
                    _callbackPool.RegisterCallback(database.Name, _auth.UserLogin, _auth.Token, _auth.SessionId, _callback, _auth.UserSessions.Values.ToList());
                    _callbackRegistered = true;
                }

                if (_processor == null)
                    _processor = await _processorFactory.CreateAsync(database, _callback, _databaseLogicFactory, _auth, _callbackPool, _rulesCollection, _notifier, _databaseManager, _metricsEvents);
                return _processor;
            }
            finally
            {
                _processorLock.Release();
            }
        }

        /// <summary>
        /// Same rule the database logic applies to access records and levels: unknown objects are
        /// not found, objects without View are denied.
        /// </summary>
        private static async Task<DObject> GetViewableObjectAsync(IDatabase database, Guid objectId, INPerson person)
        {
            var obj = await database.CachingLayer.GetObjectAsync(objectId);
            if (obj == null)
                throw new PilotServerNotFoundException($"Object {objectId} not found");

            var access = await database.ObjectSecurity.CalcAccessAsync(obj, AccessSubject.ByPerson(person), AccessFlags.None);
            if (!access.HasFlag(AccessLevel.View))
                throw new PilotServerAccessDeniedException($"Access denied. Object id: {objectId}");
            return obj;
        }

        /// <summary>
        /// A changeset is accepted only as the session's own person.
        /// </summary>
        private static void CheckCreator(DChangesetData changesetData, DPerson person)
        {
            if (changesetData == null)
                throw new ArgumentNullException(nameof(changesetData));
            if (changesetData.CreatorId != person.Id)
                throw new PilotServerAccessDeniedException($"Changeset creator {changesetData.CreatorId} is not the session's person");
        }

        private void OnPeopleChanged(string databaseName, IReadOnlyList<DPerson> changed)
        {
            if (changed == null || changed.Count == 0)
                return;
            var lastChanged = changed.Max(p => p.LastChange);
            _adminCallbackPool.NotifyChangeset(databaseName, new PersonChangeset(lastChanged));
            _callbackPool.NotifyChangeset(databaseName, new PersonChangeset(lastChanged));
        }

        private void OnOrganisationUnitChanged(string databaseName, IReadOnlyList<DOrganisationUnit> changed)
        {
            if (changed == null || changed.Count == 0)
                return;
            var lastChanged = changed.Max(ou => ou.LastChange);
            _adminCallbackPool.NotifyChangeset(databaseName, new OrganisationUnitChangeset(lastChanged));
            _callbackPool.NotifyChangeset(databaseName, new OrganisationUnitChangeset(lastChanged));
        }

        #endregion

        #region database and metadata

        public async Task<DDatabaseInfo> OpenDatabaseAsync()
        {
            var (database, logic, person) = GetDatabase();
            await EnsureRegisteredAsync(database);
            // The client learns from it which person it is connected as.
            var info = await logic.GetDatabaseInfoAsync();
            info.Person = database.People[person.Id].Dto;
            return info;
        }

        /// <summary>
        /// Only the database the session logged in to can be asked for.
        /// </summary>
        public Task<DDatabaseInfo> GetDatabaseAsync(string database)
        {
            if (!string.Equals(database, _auth.DatabaseName, StringComparison.OrdinalIgnoreCase))
                throw new PilotServerAccessDeniedException($"The session is not logged in to database {database}");
            return GetDatabaseInfoAsync();
        }

        public Task<DDatabaseInfo> GetDatabaseInfoAsync()
        {
            var (_, logic, _) = GetDatabase();
            return logic.GetDatabaseInfoAsync();
        }

        /// <summary>
        /// The whole current metadata, as the admin API gives it; localVersion is not used to
        /// shorten the answer.
        /// </summary>
        public Task<DMetadata> GetMetadataAsync(long localVersion)
        {
            var (database, _, _) = GetDatabase();
            return Task.FromResult(database.Metadata.Dto);
        }

        #endregion

        #region settings

        public Task<DSettings> GetPersonalSettingsAsync(string key = null)
        {
            var (_, logic, person) = GetDatabase();
            return logic.GetPersonalSettingsAsync(person, key);
        }

        public Task<DSettings> GetCommonSettingsAsync()
        {
            var (_, logic, person) = GetDatabase();
            return logic.GetCommonSettingsAsync(person);
        }

        /// <summary>
        /// The logic checks who may change what; afterwards the sessions of the people the change
        /// targets are told which key changed.
        /// </summary>
        public async Task ChangeSettingsAsync(DSettingsChange change)
        {
            var (database, logic, person) = GetDatabase();
            await logic.ChangeSettingsAsync(person, change);

            List<string> logins;
            if (change.PersonId != DSettingsChange.UNDEFINED)
                logins = database.People.Values.Where(p => p.Id == change.PersonId).Select(p => p.Login).ToList();
            else
                logins = database.People.Values.Where(p => p.AllOrgUnits.Contains(change.OrgUnitId)).Select(p => p.Login).ToList();
            _callbackPool.NotifySettingsChangeset(database.Name, logins, change);
        }

        #endregion

        #region objects and changesets

        public Task<List<DObject>> GetObjectsAsync(Guid[] ids)
        {
            var (_, logic, person) = GetDatabase();
            return logic.GetObjectsAsync(ids, person);
        }

        public async Task<List<ValueTuple<DObject, AccessLevel, List<int>>>> GetObjectsWithRightsAsync(Guid[] ids)
        {
            var (_, logic, person) = GetDatabase();
            return await logic.GetObjectsWithAccessRightsAsync(ids, person);
        }

        public async Task<List<DChangeset>> GetChangesetsAsync(long first, long last)
        {
            var (_, logic, _) = GetDatabase();
            var changesets = await logic.GetChangesetsAsync(first, last);
            return changesets.ToList();
        }

        /// <summary>
        /// Applies the changeset and waits for it: the stored changeset is returned, and a failure
        /// is thrown to the caller.
        /// </summary>
        public async Task<DChangeset> ChangeAsync(DChangesetData changesetData)
        {
            var (database, _, person) = GetDatabase();
            CheckCreator(changesetData, person);
            var processor = await EnsureRegisteredAsync(database);

            var journal = new UserActionLogger(database, _ignoreUserActionsLogging);
            var answer = await processor.ChangeAsync(changesetData, IpAddress, journal);
            if (answer.Error != null)
            {
                var e = ProtoExceptionInfo.Deserialize(answer.Error);
                _metricsEvents.RaiseOnChangeset(answer.Identity, ChangesetStatus.Error, e);
                Logger.Error("Database change result error: ", e);
                throw e;
            }

            _metricsEvents.RaiseOnChangeset(changesetData.Identity, ChangesetStatus.Completed, null);
            database.ChangesetListener.ChangesetCompleted(answer.Result.Changeset);
            return answer.Result.Changeset.Dto;
        }

        /// <summary>
        /// Applies the changeset; the outcome comes back through the session callback
        /// (NotifyChangeAsyncCompleted / NotifyChangeAsyncError).
        /// </summary>
        public async Task ChangeAsyncAsync(DChangesetData changesetData)
        {
            var (database, _, person) = GetDatabase();
            CheckCreator(changesetData, person);
            var processor = await EnsureRegisteredAsync(database);
            await processor.ChangeAsync(changesetData);
        }

        public async Task<IEnumerable<DHistoryItem>> GetHistoryItemsAsync(Guid[] ids)
        {
            var (database, logic, person) = GetDatabase();
            var items = (await logic.GetHistoryItemsAsync(ids)).ToList();
            foreach (var objectId in items.Select(x => x.ObjectId).Distinct())
            {
                await GetViewableObjectAsync(database, objectId, person);
            }
            return items;
        }

        public async Task<List<int>> GetSubscribersAsync(Guid objId)
        {
            var (database, logic, person) = GetDatabase();
            await GetViewableObjectAsync(database, objId, person);
            var subscribers = await logic.GetSubscribersAsync(objId);
            return subscribers.ToList();
        }

        #endregion

        #region people and organisation units

        public Task<List<DPerson>> LoadPeopleAsync()
        {
            var (database, _, _) = GetDatabase();
            return Task.FromResult(database.People.Select(x => x.Value.Dto).ToList());
        }

        public Task<List<DPerson>> LoadPeopleAsync(long lastKnownChange)
        {
            var (_, logic, _) = GetDatabase();
            return Task.FromResult(logic.GetPeople(lastKnownChange));
        }

        /// <summary>
        /// Unknown ids are skipped.
        /// </summary>
        public Task<List<DPerson>> LoadPeopleByIdsAsync(int[] ids)
        {
            var (database, _, _) = GetDatabase();
            var result = new List<DPerson>();
            foreach (var id in (ids ?? Array.Empty<int>()).Distinct())
            {
                if (database.People.TryGetValue(id, out var person))
                    result.Add(person.Dto);
            }
            return Task.FromResult(result);
        }

        public Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync()
        {
            var (database, _, _) = GetDatabase();
            return Task.FromResult(database.OrganisationUnits.Select(x => x.Value.Dto).ToList());
        }

        public Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync(long lastKnownChange)
        {
            var (_, logic, _) = GetDatabase();
            return Task.FromResult(logic.GetOrganisationUnits(lastKnownChange));
        }

        /// <summary>
        /// Unknown ids are skipped.
        /// </summary>
        public Task<List<DOrganisationUnit>> LoadOrganisationUnitsByIdsAsync(int[] ids)
        {
            var (database, _, _) = GetDatabase();
            var result = new List<DOrganisationUnit>();
            foreach (var id in (ids ?? Array.Empty<int>()).Distinct())
            {
                if (database.OrganisationUnits.TryGetValue(id, out var unit))
                    result.Add(unit.Dto);
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// A user updates only their own person (comment, e-mail, phone, inactive flag, time zone).
        /// </summary>
        public async Task UpdatePersonAsync(DPersonUpdateInfo updateInfo)
        {
            if (updateInfo == null)
                throw new ArgumentNullException(nameof(updateInfo));
            var (database, logic, person) = GetDatabase();
            Security.PersistedInputValidator.Validate(updateInfo);

            var changeset = updateInfo.AsChangeset(person.Id, database.People);
            var journal = new UserActionLogger(database, _ignoreUserActionsLogging);
            var result = await logic.ChangePeopleByUserAsync(changeset, IpAddress, database.People[person.Id], journal);

            OnPeopleChanged(database.Name, result.ChangedPeople);
            OnOrganisationUnitChanged(database.Name, result.ChangedOrgUnits);
        }

        /// <summary>
        /// A user sets the deputies of their own positions: every organisation unit the session's
        /// person holds gets the given deputy lists.
        /// </summary>
        public async Task UpdateOrganisationUnitAsync(DOrganisationUnitUpdateInfo updateInfo)
        {
            if (updateInfo == null)
                throw new ArgumentNullException(nameof(updateInfo));
            var (database, logic, person) = GetDatabase();
            Security.PersistedInputValidator.Validate(updateInfo);

            var current = database.People[person.Id];
            var positions = current.Positions
                .Where(id => database.OrganisationUnits.TryGetValue(id, out var unit) && unit.Person == person.Id)
                .ToList();
            if (positions.Count == 0)
                throw new PilotServerAccessDeniedException($"Person {person.Id} holds no position to update");

            var journal = new UserActionLogger(database, _ignoreUserActionsLogging);
            foreach (var positionId in positions)
            {
                var changeset = updateInfo.AsChangeset(database.OrganisationUnits[positionId]);
                var result = await logic.ChangeOrganisationUnitsByUserAsync(changeset, IpAddress, current, journal);
                OnPeopleChanged(database.Name, result.ChangedPeople);
                OnOrganisationUnitChanged(database.Name, result.ChangedOrgUnits);
            }
        }

        #endregion

        #region searches, commands, custom notifications

        /// <summary>
        /// Results go to the session callback, tagged with the search definition id.
        /// </summary>
        public async Task AddSearchAsync(DSearchDefinition searchDefinition)
        {
            if (searchDefinition == null)
                throw new ArgumentNullException(nameof(searchDefinition));
            var (database, _, person) = GetDatabase();
            await EnsureRegisteredAsync(database);

            lock (_locker)
            {
                _searches.Add(searchDefinition.Id);
            }
            database.SearchesHost.AddSearch(searchDefinition, person, new SearchServerCallback(searchDefinition.Id, _callback),
                () => database.PeopleByPositions, () => database.UserStatesByIds);
        }

        /// <summary>
        /// Only a search this session added can be removed here; other ids are ignored.
        /// </summary>
        public Task RemoveSearchAsync(Guid searchDefinitionId)
        {
            var (database, _, _) = GetDatabase();
            bool own;
            lock (_locker)
            {
                own = _searches.Remove(searchDefinitionId);
            }
            if (own)
                database.SearchesHost.RemoveSearch(searchDefinitionId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The command's result comes back through the session callback.
        /// </summary>
        public Task InvokeCommandAsync(string commandName, Guid requestId, byte[] data)
        {
            var (database, _, _) = GetDatabase();
            database.ServerCommandService.InvokeCommand(commandName, requestId, data, new LegacyServerCommandResultAdapter(_callback));
            return Task.CompletedTask;
        }

        public async Task SubscribeCustomNotificationAsync(string name)
        {
            var (database, _, _) = GetDatabase();
            await EnsureRegisteredAsync(database);
            lock (_locker)
            {
                _customNotifications.Add(name);
            }
            database.CustomNotificationManager.Subscribe(name, _auth.Token);
        }

        public Task UnsubscribeCustomNotificationAsync(string name)
        {
            var (database, _, _) = GetDatabase();
            lock (_locker)
            {
                _customNotifications.Remove(name);
            }
            database.CustomNotificationManager.Unsubscribe(name, _auth.Token);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Delivered to every session of the database that subscribed to the name.
        /// </summary>
        public Task SendCustomNotificationAsync(string name, byte[] data)
        {
            var (database, _, _) = GetDatabase();
            var manager = database.CustomNotificationManager;
            _callbackPool.NotifyCustomNotification(database.Name, name, token => manager.IsSubscribed(name, token), data);
            return Task.CompletedTask;
        }

        #endregion

        #region access

        public Task<IEnumerable<AccessRecord>> LoadAccessRecordsAsync(Guid objectId)
        {
            var (_, logic, person) = GetDatabase();
            return logic.LoadAccessRecordsAsync(objectId, person);
        }

        public async Task<List<IEnumerable<AccessRecord>>> LoadAccessRecordsBatchAsync(Guid[] objectIds)
        {
            var (_, logic, person) = GetDatabase();
            var result = new List<IEnumerable<AccessRecord>>();
            foreach (var objectId in objectIds ?? Array.Empty<Guid>())
            {
                result.Add(await logic.LoadAccessRecordsAsync(objectId, person));
            }
            return result;
        }

        /// <summary>
        /// The caller must be able to view the object; the level is calculated for the given person.
        /// </summary>
        public Task<AccessLevel> CalcAccessByPersonAsync(Guid objectId, int personId, AccessFlags flags = AccessFlags.None)
        {
            var (database, logic, person) = GetDatabase();
            if (!database.People.TryGetValue(personId, out var subject))
                throw new PilotServerNotFoundException($"Person {personId} not found");
            return logic.CalcAccessAsync(objectId, person, AccessSubject.ByPerson(subject), flags);
        }

        /// <summary>
        /// The caller must be able to view the object; the level is calculated for the given
        /// organisation unit.
        /// </summary>
        public Task<AccessLevel> CalcAccessByUnitAsync(Guid objectId, int unitId, AccessFlags flags = AccessFlags.None)
        {
            var (database, logic, person) = GetDatabase();
            if (!database.OrganisationUnits.ContainsKey(unitId))
                throw new PilotServerNotFoundException($"Organisation unit {unitId} not found");
            return logic.CalcAccessAsync(objectId, person, AccessSubject.ByPosition(unitId, database.OrganisationUnits), flags);
        }

        #endregion

        /// <summary>
        /// Drops the session's callback registrations, searches and custom notification
        /// subscriptions.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            List<Guid> searches;
            List<string> notifications;
            IChangesetProcessor processor;
            bool registered;

            await _processorLock.WaitAsync();
            try
            {
                lock (_locker)
                {
                    if (_isDisposed)
                        return;
                    _isDisposed = true;
                    searches = _searches.ToList();
                    notifications = _customNotifications.ToList();
                    _searches.Clear();
                    _customNotifications.Clear();
                }
                processor = _processor;
                _processor = null;
                registered = _callbackRegistered;
                _callbackRegistered = false;
            }
            finally
            {
                _processorLock.Release();
            }

            try
            {
                if (registered)
                    _callbackPool.UnregisterCallback(_callback);
                // The processor (callback registrator) unregisters the person notifier; the
                // factory disposes the processor behind it.
                processor?.Dispose();
                _processorFactory.Dispose();

                if ((searches.Count > 0 || notifications.Count > 0) && !string.IsNullOrEmpty(_auth.DatabaseName))
                {
                    var database = _databaseManager.GetDatabase(_auth.DatabaseName);
                    foreach (var id in searches)
                        database.SearchesHost.RemoveSearch(id);
                    foreach (var name in notifications)
                        database.CustomNotificationManager.Unsubscribe(name, _auth.Token);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error while disposing server object", e);
            }
        }
    }
}
