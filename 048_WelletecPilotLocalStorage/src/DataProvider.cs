/*
 * Serves every data request of the client from a local cache first and passes what the cache
 * lacks, or what may be stale, to the remote storage, whose answers come back through the listener
 * methods to be stored and reported. A local edit is written to storage as a local changeset, kept
 * in memory in the order it was made, and laid over the stored object each time that object is
 * read, until a server changeset with the same identity arrives and the changeset is dropped. All
 * storage reads and writes, and every shared list, are guarded by one lock. Calls to the server
 * and to the upload queues mostly run after that lock is released. Start must run before the
 * settings methods, because it creates the settings change tracker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Automation;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage.Messages;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// The client's data provider over the local cache and the server. Requests are answered
    /// from the local storage first and asked of the server for what it lacks; what the server
    /// sends is stored and handed on. A local change is kept in the storage as a local changeset
    /// (shown over the stored objects at once) until the server has saved it, so a change made
    /// offline is uploaded once the connection is back.
    /// </summary>
    class DataProvider : IDataProvider, IRemoteStorageListener
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DataProvider));

        // Written with every settings answer, so settings the server gave empty are known as
        // loaded when the client starts offline.
        private const string SETTINGS_LOADED_KEY = "loaded";

        /// <summary>
        /// Guards the local storage, the in-memory changeset lists, the forbidden set and the apply
        /// cache; server calls and queue calls are kept outside it where the code allows.
        /// </summary>
        private readonly object _lock = new object();
        private readonly ILocalStorage _localStorage;
        private readonly IRemoteStorage _remoteStorage;
        private readonly IChangesetUploadQueue _changesetUploadQueue;
        private readonly ISettingsUploadQueue _settingsUploadQueue;
        private readonly ISyncStateProvider _syncStateProvider;
        private readonly IAutomationServiceProvider _automationServiceProvider;
        private readonly IRemoteObjectLoader _remoteObjectLoader;
        private readonly IUploadProgressListener _uploadProgressListener;
        private readonly IFileStorage _fileStorage;
        private readonly ISubscriptionManager _subscriptionManager;
        private readonly ILocalSearchIndexUpdater _searchIndexUpdater;
        private readonly IDataProviderListener _listener;
        private LocalSettingsChanges _settingsChanges;
        /// <summary>
        /// May be null: the constructor checks it, but every use of it is shown as a
        /// null-conditional call.
        /// </summary>
        private readonly IExceptionListener _exceptionListener;
        private readonly ChangeDetector _changeDetector;
        /// <summary>
        /// Caches the result of laying local changes over a stored object; it is invalidated by
        /// object id when the server sends a new version, and by changeset identity when a
        /// changeset is dropped.
        /// </summary>
        private readonly ChangeApplyCache _changeApplyCache = new ChangeApplyCache();
        /// <summary>
        /// Local changesets not yet saved by the server, in the order they were made; this order is
        /// the order in which ApplyLocalChanges lays them over an object.
        /// </summary>
        private readonly List<INChangesetData> _localChangesets = new List<INChangesetData>();
        /// <summary>
        /// Snapshot taken in Start of the changesets left from an earlier run; the first Connected
        /// consumes it and sets it to null, so a later reconnect does not queue them a second time.
        /// </summary>
        private List<INChangesetData> _storedChangesets;
        /// <summary>
        /// Ids the server reported as non-existent; an id leaves the set when the server later
        /// sends that object, and ReloadForbiddenObjects asks for all of them again.
        /// </summary>
        private readonly HashSet<Guid> _forbidden = new HashSet<Guid>();
        private readonly LocalAccessProvider _accessProvider;
        private readonly LocalTypesCache _typesCache = new LocalTypesCache();
        private Guid _databaseId;
        /// <summary>
        /// Set only by Connected and read by LoadObjects to decide whether missing objects are
        /// reported as not in the cache.
        /// </summary>
        private bool _isOnline;
        /// <summary>
        /// Built lazily from the stored metadata by GetAutomationEventHandler and reused for later
        /// events; metadata updates are passed on to it.
        /// </summary>
        private AutomationEventHandler _automationEventHandler;

        /// <summary>
        /// The sync state provider, automation service provider, file storage, subscription manager
        /// and search index updater may be null; every use of them checks for null first, and each
        /// feature then simply does nothing.
        /// </summary>
        public DataProvider(ILocalStorage localStorage, IRemoteStorage remoteStorage, IChangesetUploadQueue changesetUploadQueue,
            ISettingsUploadQueue settingsUploadQueue, IInvalidVersionRestorer invalidVersionRestorer, ISyncStateProvider syncStateProvider,
            IAutomationServiceProvider automationServiceProvider, IRemoteObjectLoader remoteObjectLoader, IUploadProgressListener uploadProgressListener,
            IFileStorage fileStorage, ISubscriptionManager subscriptionManager, ILocalSearchIndexUpdater searchIndexUpdater, IDataProviderListener listener,
            IExceptionListener exceptionListener)
        {
            _localStorage = localStorage ?? throw new ArgumentNullException(nameof(localStorage));
            _remoteStorage = remoteStorage ?? throw new ArgumentNullException(nameof(remoteStorage));
            _changesetUploadQueue = changesetUploadQueue ?? throw new ArgumentNullException(nameof(changesetUploadQueue));
            _settingsUploadQueue = settingsUploadQueue ?? throw new ArgumentNullException(nameof(settingsUploadQueue));
            _syncStateProvider = syncStateProvider;
            _automationServiceProvider = automationServiceProvider;
            _remoteObjectLoader = remoteObjectLoader ?? throw new ArgumentNullException(nameof(remoteObjectLoader));
            _uploadProgressListener = uploadProgressListener ?? throw new ArgumentNullException(nameof(uploadProgressListener));
            _fileStorage = fileStorage;
            _subscriptionManager = subscriptionManager;
            _searchIndexUpdater = searchIndexUpdater;
            _listener = listener ?? throw new ArgumentNullException(nameof(listener));
            _exceptionListener = exceptionListener ?? throw new ArgumentNullException(nameof(exceptionListener));
            // The change detector and the access provider are built here from the injected parts,
            // so they share the same storage and listener.
            _changeDetector = new ChangeDetector(localStorage, remoteStorage, invalidVersionRestorer);
            _accessProvider = new LocalAccessProvider(this, listener);
        }

        /// <summary>
        /// The local changesets left from an earlier run go to the upload queue again once the
        /// session has signed in (Connected: the queue sends the file bodies straight to the
        /// server, which refuses them before); the settings changes not yet saved by the server
        /// are queued again here.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                // The types cache is filled from the stored metadata before any object is shown,
                // so it is ready even when the client starts offline.
                var metadata = _localStorage.LoadMetadata();
                if (metadata != null)
                    _typesCache.Update(metadata);

                _localChangesets.AddRange(_localStorage.LoadLocalChangesets());
                foreach (var changeset in _localChangesets)
                {
                    // Every leftover changeset is registered with the sync state before it is
                    // queued, so its state can be tracked once Connected uploads it.
                    _syncStateProvider?.RegisterChangeset(changeset);
                }
                // A copy, not the same list: changesets discarded or completed before the first
                // Connected remain in this snapshot, and Connected filters them out against
                // _localChangesets.
                _storedChangesets = _localChangesets.ToList();
                // Created only here, so ChangeSettings, UpdateSettings and SettingsSaveCompleted
                // depend on Start having run first.
                _settingsChanges = new LocalSettingsChanges(_localStorage, _listener, _settingsUploadQueue);
            }
        }

        public ILocalTypesCache TypesCache => _typesCache;

        #region IDataProvider

        public void LoadMetadata()
        {
            long localVersion;
            lock (_lock)
            {
                var metadata = _localStorage.LoadMetadata();
                // A missing metadata record gives version 0, so the server is asked for all of it.
                localVersion = metadata?.Version ?? 0;
                if (metadata != null)
                {
                    _typesCache.Update(metadata);
                    _listener.UpdateMetadata(metadata);
                }

                var people = _localStorage.LoadPeople();
                if (people.Count > 0)
                    _listener.UpdatePeople(people);
                var person = _localStorage.CurrentPerson();
                if (person != null)
                    _listener.UpdatePerson(person);
                var units = _localStorage.LoadOrganisationUnits();
                if (units.Count > 0)
                    _listener.UpdateOrganisationUnits(units);
                // Stored settings are reported under the empty request id, the same id used for
                // settings that were not requested.
                var settings = LoadStoredSettings();
                if (settings != null)
                    _listener.UpdateLocalSettings(Guid.Empty, settings);
                var notifications = _localStorage.GetAllNotifications().ToList();
                if (notifications.Count > 0)
                    _listener.UpdateNotifications(notifications);
                if (_databaseId != Guid.Empty)
                    _listener.UpdateDatabaseInfo(_databaseId);
            }

            // The server requests go out only after the lock is released; the local version is
            // passed so the server can answer with what is newer, and the answers arrive later
            // through UpdateMetadata, UpdatePeople and UpdateSettings.
            _remoteStorage.LoadMetadata(localVersion);
            _remoteStorage.LoadPeople();
            _remoteStorage.LoadOrganisationUnits();
            // A fresh request id keeps the answer from being treated as a single changed key,
            // since UpdateSettings merges only answers under the empty id.
            _remoteStorage.LoadPersonalSettings(Guid.NewGuid());
        }

        /// <summary>
        /// Objects in the cache are given at once (with the local changes over them); those it
        /// lacks, and those a later changeset changed, are asked of the server. While offline the
        /// missing ones are reported as not in the cache.
        /// </summary>
        public void LoadObjects(IEnumerable<Guid> ids, OperationPriority priority = OperationPriority.Normal)
        {
            var found = new List<INObject>();
            var toLoad = new List<Guid>();
            var missing = new List<Guid>();
            lock (_lock)
            {
                // Duplicates are removed first. For example, ids [A, A, B], with A cached and
                // unchanged and B not cached, give found [A], missing [B] and toLoad [B].
                foreach (var id in ids.Distinct())
                {
                    var stored = _localStorage.LoadObject(id);
                    // A null result means the object is neither in the storage nor created by a
                    // local changeset.
                    var obj = ApplyLocalChanges(id, stored);
                    if (obj == null)
                    {
                        missing.Add(id);
                        // A missing id is requested from the server even while offline, in
                        // addition to the not-in-cache report.
                        toLoad.Add(id);
                        continue;
                    }
                    found.Add(obj);
                    // An object that exists only because a local changeset created it has no
                    // stored version, so the server is still asked for it.
                    if (stored == null || _changeDetector.WasChanged(id, stored.LastChange, out _))
                        toLoad.Add(id);
                }
                if (found.Count > 0)
                    NotifyObjects(found);
                // While online the server answer is awaited and no not-in-cache report is made.
                if (missing.Count > 0 && !_isOnline)
                    _listener.NotInCache(missing);
            }
            // The server request runs outside the lock; objects come back through UpdateObjects.
            if (toLoad.Count > 0)
                _remoteStorage.LoadObjects(toLoad);
        }

        public void ReloadForbiddenObjects()
        {
            List<Guid> ids;
            lock (_lock)
            {
                // The set is emptied before the request; an object the server still refuses comes
                // back through UpdateNonExistentObjects and enters the set again.
                ids = _forbidden.ToList();
                _forbidden.Clear();
            }
            if (ids.Count > 0)
                _remoteStorage.LoadObjects(ids);
        }

        public void LoadHistoryItems(IEnumerable<Guid> ids)
        {
            var found = new List<INHistoryItem>();
            var missing = new List<Guid>();
            lock (_lock)
            {
                foreach (var id in ids.Distinct())
                {
                    // History items have no local changesets, so a stored item is reported as it
                    // is.
                    var item = _localStorage.LoadHistoryItem(id);
                    if (item != null)
                        found.Add(item);
                    else
                        missing.Add(id);
                }
            }
            if (found.Count > 0)
                _listener.UpdateHistoryItems(found);
            if (missing.Count > 0)
                _remoteStorage.LoadHistoryItems(missing);
        }

        /// <summary>
        /// The change is stored as a local changeset and shown over the stored objects; then it
        /// is indexed, reported complete locally and queued for upload.
        /// </summary>
        public void Apply(INChangesetData changesetData)
        {
            lock (_lock)
            {
                // The changeset is written to storage before anything else. If storage fails, the
                // method returns before it is kept in memory, shown or queued, so the change is
                // not uploaded.
                try
                {
                    _localStorage.AddLocalChangeset(changesetData);
                }
                catch (Exception e)
                {
                    Logger.Error($"Changeset {changesetData.Identity} is not stored", e);
                    _listener.LocalChangeError(changesetData.Identity, e);
                    return;
                }
                // Added after the store succeeds, so ApplyLocalChanges below already includes the
                // new changes.
                _localChangesets.Add(changesetData);

                // Each changed object is read again from storage with all local changesets laid
                // over it; an object that ends up null is left out of the update.
                var updated = ChangedIds(changesetData).Select(id => ApplyLocalChanges(id, _localStorage.LoadObject(id)))
                    .Where(o => o != null).ToList();
                if (updated.Count > 0)
                    NotifyObjects(updated);

                if (_searchIndexUpdater != null)
                    _searchIndexUpdater.Update(changesetData.Changes, changes => _listener.LocalChangeCompleted(changesetData.Identity, changes));
                else
                    _listener.LocalChangeCompleted(changesetData.Identity, changesetData.Changes);
            }
            // Queued outside the lock; the changeset stays local until AddChangesets sees a server
            // changeset with its identity.
            _changesetUploadQueue.Enqueue(changesetData);
        }

        public void Apply(DPersonUpdateInfo updateInfo)
        {
            _remoteStorage.UpdatePerson(updateInfo);
        }

        public void Apply(DOrganisationUnitUpdateInfo updateInfo)
        {
            _remoteStorage.UpdateOrganisationUnit(updateInfo);
        }

        public void Discard(IEnumerable<INObject> change)
        {
            // Whole changesets are discarded. For example, if a changeset changed both X and Y and
            // only X is passed, the changes to Y are discarded too.
            var ids = change.Select(o => o.Id).AsHashSet();
            List<Guid> identities;
            lock (_lock)
                identities = _localChangesets.Where(c => ChangedIds(c).Any(ids.Contains)).Select(c => c.Identity).ToList();
            foreach (var identity in identities)
                DiscardChanges(identity);
        }

        /// <summary>
        /// The local changeset is dropped from the storage and the upload queue; its objects are
        /// shown again as stored, and objects it created and the server never saw as non-existent.
        /// </summary>
        public void DiscardChanges(Guid identity)
        {
            INChangesetData changeset;
            lock (_lock)
            {
                changeset = _localChangesets.FirstOrDefault(c => c.Identity == identity);
                // An unknown identity, such as one already completed by the server, is ignored.
                if (changeset == null)
                    return;
                // Removed before the objects are rebuilt, so ApplyLocalChanges below no longer
                // includes this changeset's changes.
                RemoveLocalChangeset(changeset);

                var updated = new List<INObject>();
                var nonExistent = new List<Guid>();
                foreach (var id in ChangedIds(changeset))
                {
                    var obj = ApplyLocalChanges(id, _localStorage.LoadObject(id));
                    if (obj != null)
                        updated.Add(obj);
                    else
                        nonExistent.Add(id);
                }
                if (updated.Count > 0)
                    NotifyObjects(updated);
                if (nonExistent.Count > 0)
                    _listener.UpdateNonExistentObjects(nonExistent);
            }
            // Removal from the upload queue happens after the lock is released, as enqueueing does
            // in Apply.
            _changesetUploadQueue.Remove(changeset);
        }

        public void RetryChanges(RetryChange retry)
        {
            List<INChangesetData> changesets;
            lock (_lock)
            {
                // An identity takes precedence over an object; when neither is given, every local
                // changeset is retried, in the order it was made.
                if (retry.Identity != null)
                    changesets = _localChangesets.Where(c => c.Identity == retry.Identity.Value).ToList();
                else if (retry.Object != null)
                    changesets = _localChangesets.Where(c => ChangedIds(c).Contains(retry.Object.Id)).ToList();
                else
                    changesets = _localChangesets.ToList();
            }
            foreach (var changeset in changesets)
            {
                _syncStateProvider?.OnChangesetRetry(changeset.Identity);
                _changesetUploadQueue.Enqueue(changeset);
            }
        }

        public void AddSearch(DSearchDefinition searchDefinition)
        {
            _remoteStorage.AddSearch(searchDefinition);
        }

        public void RemoveSearch(Guid searchDefinitionId)
        {
            _remoteStorage.RemoveSearch(searchDefinitionId);
        }

        public void DeleteNotifications(IEnumerable<Guid> ids)
        {
            lock (_lock)
                _localStorage.DeleteNotifications(ids);
        }

        public void DeleteAllNotifications()
        {
            lock (_lock)
                _localStorage.DeleteAllNotifications();
        }

        /// <summary>
        /// Offline the database resolver remembers only the person's id; the cached person of
        /// that id is kept then.
        /// </summary>
        public void UpdateDatabaseInfo(DDatabaseInfo info)
        {
            // The person from the server is wrapped before the lock is taken; a null Person leaves
            // the current person unchanged.
            INPerson person = info.Person == null ? null : new NPerson(info.Person);
            lock (_lock)
            {
                _databaseId = info.DatabaseId;
                // An empty login marks the offline answer; the cached person with the same id is
                // used then, and the new one only when none is cached.
                if (person != null && string.IsNullOrEmpty(info.Person.Login))
                    person = _localStorage.LoadPeople().FirstOrDefault(p => p.Id == person.Id) ?? person;
                if (person != null)
                    _localStorage.SetCurrentPerson(person);
            }
            // The listener is told after the lock is released.
            _listener.UpdateDatabaseInfo(info.DatabaseId);
            if (person != null)
                _listener.UpdatePerson(person);
        }

        public void LoadPersonalSettings(Guid requestId)
        {
            INSettings settings;
            lock (_lock)
                settings = LoadStoredSettings();
            if (settings != null)
                _listener.UpdateLocalSettings(requestId, settings);
            _remoteStorage.LoadPersonalSettings(requestId);
        }

        public void LoadCommonSettings(Guid requestId)
        {
            _remoteStorage.LoadCommonSettings(requestId);
        }

        /// <summary>
        /// Kept until the server has saved it, so it is sent again after a restart.
        /// </summary>
        public void ChangeSettings(INSettingsChange change)
        {
            lock (_lock)
                _settingsChanges.AddChange(change);
        }

        public void UpdateLocalSettings(INSettings settings)
        {
            lock (_lock)
                StoreSettings(settings);
            _listener.UpdateLocalSettings(Guid.Empty, settings);
        }

        public void LoadCorrespondenceHistoryForAnnotation(Guid annotationId)
        {
            List<Guid> ids;
            lock (_lock)
                ids = _localStorage.SelectAnnotationReadHistory(annotationId).ToList();
            _listener.UpdateReadAnnotationCorrespondence(annotationId, ids);
        }

        public void DeleteCorrespondenceHistoryForAnnotation(Guid annotationId)
        {
            lock (_lock)
                _localStorage.DeleteAnnotationReadHistory(annotationId);
        }

        public void InsertOrReplaceCorrespondenceHistoryForAnnotation(DAnnotationCorrespondenceHistory history)
        {
            lock (_lock)
                _localStorage.UpdateAnnotationReadHistory(history);
        }

        /// <summary>
        /// The files in the local file storage that belong to cached objects under the root (all
        /// cached objects without a root), which the cache cleaner may drop.
        /// </summary>
        public void LoadCleanableFileIds(Guid requestId, Guid? rootId)
        {
            var ids = new List<Guid>();
            lock (_lock)
            {
                // Every stored object is visited. With a root R, an object is kept when its id is
                // R or R appears in its context; other objects are skipped.
                _localStorage.EnumerateObjects(1000, objects =>
                {
                    foreach (var obj in objects)
                    {
                        if (rootId != null && obj.Id != rootId.Value && !obj.Context.Contains(rootId.Value))
                            continue;
                        foreach (var file in ((INObject)obj).ActualFileSnapshot.Files)
                        {
                            // Without a file storage every file id is listed; with one, only files
                            // present in it.
                            if (_fileStorage == null || _fileStorage.Exists(file.Id))
                                ids.Add(file.Id);
                        }
                    }
                });
            }
            _listener.UpdateCleanableFileIds(requestId, ids);
        }

        /// <summary>
        /// Runs the client-triggered automation of the metadata for the event (on a worker) over
        /// the cached objects; the changes it makes are applied as a local changeset and uploaded
        /// like any other. Without an automation service provider nothing runs on the client.
        /// </summary>
        public void PublishAutomationEvent(AutomationEventArgs automationEventArgs)
        {
            // The check is made on the caller's thread, so no worker is started when nothing could
            // run.
            if (_automationServiceProvider == null)
                return;
            // Runs on the thread pool and the caller does not wait; any failure inside is logged
            // and passed to the exception listener instead of being thrown.
            Task.Run(async () =>
            {
                try
                {
                    var handler = GetAutomationEventHandler();
                    // No handler means no stored metadata yet; the event is dropped, and the next
                    // event tries to build the handler again.
                    if (handler == null)
                        return;
                    // The automation reads and writes through the cached backend, so it sees
                    // objects with their local changes, and the server is asked only for objects
                    // missing from the cache.
                    var backend = new AutomationModifierBackend(new ModifierBackend(new CachedModifierBackend(this)));
                    var result = await handler.HandleAsync(Guid.NewGuid(), automationEventArgs, backend, null);
                    var person = _localStorage.CurrentPerson();
                    // Nothing is applied when the automation changed nothing or no current person
                    // is stored to be the author.
                    if (result.Changes.Count == 0 || person == null)
                        return;
                    var changeset = new NChangesetData(new DChangesetData(Guid.NewGuid(), DateTime.UtcNow, person.Id, "automation", result.Changes));
                    _syncStateProvider?.RegisterChangeset(changeset);
                    // Goes through the same path as a user edit: stored, shown, indexed and queued
                    // for upload.
                    Apply(changeset);
                }
                catch (Exception e)
                {
                    Logger.Error("Client automation failed", e);
                    _exceptionListener.HandleError(e);
                }
            });
        }

        private AutomationEventHandler GetAutomationEventHandler()
        {
            lock (_lock)
            {
                // Built once under the lock from the stored metadata, with client triggers only;
                // later metadata reaches it through OnMetadataChanged in UpdateMetadata.
                if (_automationEventHandler == null)
                {
                    var metadata = _localStorage.LoadMetadata();
                    if (metadata == null)
                        return null;
                    _automationEventHandler = new AutomationEventHandler(_automationServiceProvider, new AutomationEventAnalyzer(), metadata,
                        TriggerType.Client, backend => new ModifierBase(backend, false));
                }
                return _automationEventHandler;
            }
        }

        public void InvokeServerCommand(string commandName, Guid requestId, byte[] data)
        {
            _remoteStorage.InvokeServerCommand(commandName, requestId, data);
        }

        public void SubscribeCustomNotifications(string name)
        {
            _remoteStorage.SubscribeCustomNotifications(name);
        }

        public void UnsubscribeCustomNotifications(string name)
        {
            _remoteStorage.UnsubscribeCustomNotifications(name);
        }

        public void SendCustomNotification(string name, byte[] data)
        {
            _remoteStorage.SendCustomNotification(name, data);
        }

        public void CreateExternalTask(INExternalTask task)
        {
            _remoteStorage.CreateExternalTask(task);
        }

        public void CancelTask(Guid id)
        {
            _remoteStorage.CancelTask(id);
        }

        public IObjectSecurity GetObjectSecurity()
        {
            // A new wrapper on each call over the shared access provider, which NotifyObjects
            // keeps current.
            return new ObjectSecurity(_accessProvider);
        }

        public void Idle()
        {
        }

        public void Dispose()
        {
        }

        #endregion

        #region IRemoteStorageListener

        /// <summary>
        /// A new session: the database and the person are taken, the changesets made while this
        /// cache was away are asked for, and newer metadata if there is. On the first, the local
        /// changesets left from an earlier run go to the upload queue.
        /// </summary>
        public void Connected(DDatabaseInfo info, bool isOnline)
        {
            // Set before anything else, so LoadObjects run during the rest of this call already
            // knows the state.
            _isOnline = isOnline;
            // Takes its own lock and tells the listener, so it runs before this method's lock is
            // taken.
            UpdateDatabaseInfo(info);
            long localVersion;
            List<INChangesetData> stored;
            lock (_lock)
            {
                localVersion = _localStorage.LoadMetadata()?.Version ?? 0;
                // Gives the change detector the last server changeset, which LoadObjects then uses
                // to decide whether a cached object may be stale.
                _changeDetector.SetLastChangeset(info.LastChangeset == null ? null : new NChangeset(info.LastChangeset));
                // Only the first call after Start has a snapshot. For example, if C1 and C2 were
                // left over and C1 was discarded before connecting, only C2 is queued.
                stored = _storedChangesets?.Where(_localChangesets.Contains).ToList();
                _storedChangesets = null;
            }
            if (stored != null)
            {
                foreach (var changeset in stored)
                    _changesetUploadQueue.Enqueue(changeset);
            }
            // Metadata is asked for only when the server has a newer version than the stored one.
            if (localVersion < info.MetadataVersion)
                _remoteStorage.LoadMetadata(localVersion);
        }

        public void UpdateMetadata(INMetadata metadata)
        {
            lock (_lock)
            {
                // Stored and cached together under the lock, so the types cache matches what
                // LoadMetadata would read back.
                _localStorage.UpdateMetadata(metadata);
                _typesCache.Update(metadata);
            }
            _automationEventHandler?.OnMetadataChanged(metadata);
            _listener.UpdateMetadata(metadata);
        }

        public void UpdateObjects(IEnumerable<INObject> objects)
        {
            var list = objects.ToList();
            lock (_lock)
            {
                foreach (var obj in list)
                {
                    _localStorage.UpdateObject(obj);
                    // The server version replaces the stored one, so any cached result that
                    // includes local changes for this id is dropped, and the object is no longer
                    // treated as forbidden.
                    _changeApplyCache.InvalidateObject(obj.Id);
                    _forbidden.Remove(obj.Id);
                }
                // Each object goes to the search index as a change with no old value and a copy as
                // the new value; nothing is done after indexing.
                _searchIndexUpdater?.Update(list.Select(o => (INChange)new DChange(null, o.Clone())).ToList(), _ => { });
                // The listener gets the server version with any local changesets not yet saved
                // laid over it, so an upload still in progress stays visible.
                NotifyObjects(list.Select(o => ApplyLocalChanges(o.Id, o)).ToList());
            }
        }

        public void UpdateHistoryItems(IEnumerable<INHistoryItem> historyItems)
        {
            var list = historyItems.ToList();
            lock (_lock)
            {
                foreach (var item in list)
                    _localStorage.UpdateHistoryItem(item);
            }
            _listener.UpdateHistoryItems(list);
        }

        /// <summary>
        /// Objects the server did not give (deleted or forbidden); asked again when access changes.
        /// </summary>
        public void UpdateNonExistentObjects(IReadOnlyCollection<Guid> ids)
        {
            // These ids are kept so ReloadForbiddenObjects can ask for them again.
            lock (_lock)
                _forbidden.UnionWith(ids);
            _listener.UpdateNonExistentObjects(ids);
        }

        /// <summary>
        /// Changesets the server made: a local changeset it names is done; the cached objects it
        /// changed are read again.
        /// </summary>
        public void AddChangesets(IReadOnlyList<INChangeset> newChangesets)
        {
            var completed = new List<INChangesetData>();
            var toLoad = new HashSet<Guid>();
            lock (_lock)
            {
                // The change detector sees the changesets first, so later LoadObjects calls
                // consider these objects changed.
                _changeDetector.AddChangesets(newChangesets);
                foreach (var changeset in newChangesets)
                {
                    // A local changeset with the same identity means the server has saved this
                    // client's change.
                    var local = _localChangesets.FirstOrDefault(c => c.Identity == changeset.Identity);
                    if (local != null)
                        completed.Add(local);
                    foreach (var id in changeset.Changed)
                    {
                        // Objects of this client's own changeset are read again even if they were
                        // never cached, such as objects it created; other changes matter only for
                        // cached objects.
                        if (local != null || _localStorage.LoadObject(id) != null)
                            toLoad.Add(id);
                    }
                }
            }
            // Nothing to read again; completed local changesets are not removed on this path.
            if (toLoad.Count == 0)
                return;

            // No local changeset was completed, so the objects are asked for as usual and arrive
            // through UpdateObjects.
            if (completed.Count == 0)
            {
                _remoteStorage.LoadObjects(toLoad);
                return;
            }

            // The server's versions are stored before the local changesets are dropped, so the
            // objects never show without the change.
            try
            {
                // A blocking load; a null result is treated as an empty list.
                var objects = _remoteObjectLoader.GetObjects(toLoad.ToArray()) ?? new List<DObject>();
                UpdateObjects(objects.Select(o => (INObject)new NObject(o)).ToList());
            }
            catch (Exception e)
            {
                Logger.Info("Objects of a saved changeset are loaded later: " + e.Message);
                // On failure the objects are asked for as usual, and the local changesets below
                // are still removed.
                _remoteStorage.LoadObjects(toLoad);
            }
            foreach (var changeset in completed)
            {
                lock (_lock)
                {
                    // Checked again under a new lock, because DiscardChanges may have removed the
                    // changeset after the first lock was released.
                    if (!_localChangesets.Contains(changeset))
                        continue;
                    RemoveLocalChangeset(changeset);
                }
                // Reported outside the lock, once for each local changeset completed here.
                _listener.RemoteChangeCompleted(changeset.Identity);
            }
        }

        public void SaveCompleted(INChangeset changeset)
        {
            // A save confirmation is handled as a single new changeset, so the matching local
            // changeset is completed the same way.
            AddChangesets(new[] { changeset });
        }

        public void UpdatePeople(IReadOnlyList<INPerson> people)
        {
            INPerson current;
            lock (_lock)
            {
                _localStorage.UpdatePeople(people);
                var person = _localStorage.CurrentPerson();
                // The stored current person is replaced only when the new list contains a person
                // with the same id.
                current = person == null ? null : people.FirstOrDefault(p => p.Id == person.Id);
                if (current != null)
                    _localStorage.SetCurrentPerson(current);
            }
            _listener.UpdatePeople(people);
            if (current != null)
                _listener.UpdatePerson(current);
        }

        public void UpdateOrganisationUnits(IReadOnlyList<INOrganisationUnit> organisationUnits)
        {
            lock (_lock)
                _localStorage.UpdateOrganisationUnits(organisationUnits);
            _listener.UpdateOrganisationUnits(organisationUnits);
        }

        /// <summary>
        /// The changed units came before this with UpdateOrganisationUnits.
        /// </summary>
        public void NotifyOrganisationUnitChanged(long lastOrgUnitChangeId)
        {
            Logger.Debug($"Organisation units changed up to {lastOrgUnitChangeId}");
        }

        /// <summary>
        /// The changed people came before this with UpdatePeople.
        /// </summary>
        public void NotifyPersonChanged(long lastPersonChangeId)
        {
            Logger.Debug($"People changed up to {lastPersonChangeId}");
        }

        /// <summary>
        /// A changeset the server refused stays local (to retry or discard) and shows as aborted.
        /// </summary>
        public void ErrorOccurred(Guid data, Exception fault)
        {
            // The changeset is not removed from _localChangesets or storage, so it still shows
            // over the objects and RetryChanges or DiscardChanges can act on it.
            _syncStateProvider?.OnChangesetError(data, fault);
            _listener.RemoteChangeError(data, fault);
        }

        public void ErrorOccurred(Exception exception)
        {
            _exceptionListener.HandleError(exception);
        }

        public void UpdateSearchResult(INSearchResult searchResult)
        {
            _listener.UpdateRemoteSearchResult(searchResult);
        }

        public void UpdateGeometrySearchResult(INGeometrySearchResult searchResult)
        {
            _listener.UpdateGeometrySearchResult(searchResult);
        }

        public void UpdateSettings(Guid requestId, INSettings settings)
        {
            lock (_lock)
            {
                // A changed key's callback (empty request id) carries only that key: it is merged
                // into the stored settings, and the listener gets them whole, as from a load.
                if (requestId == Guid.Empty && LoadStoredSettings() is INSettings stored)
                    settings = _settingsChanges.MergeSettings(stored, settings);
                // Every answer is stored, including an empty one, which writes the loaded key.
                StoreSettings(settings);
            }
            // The listener gets the merged settings for a single changed key, and the answer as
            // given for a requested load.
            _listener.UpdateRemoteSettings(requestId, settings);
        }

        public void SettingsSaveCompleted(Guid identity)
        {
            lock (_lock)
                _settingsChanges.SaveCompleted(identity);
        }

        public void UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            _listener.UpdateCommandResult(requestId, data, result);
        }

        public void UpdateCommandError(Guid requestId, Exception exception)
        {
            _listener.UpdateCommandError(requestId, exception);
        }

        public void NotifyCustomNotification(string name, byte[] data)
        {
            _listener.NotifyCustomNotification(name, data);
        }

        public void UpdateAccessChange(Guid objectId)
        {
            // The listener hears of the access change first, and then the object is asked for
            // again, because its access may have changed.
            _listener.NotifyInheritableAccessChanged(objectId);
            _remoteStorage.LoadObjects(new[] { objectId });
        }

        public void UpdateNotifications(IEnumerable<INNotification> notifications)
        {
            var list = notifications.ToList();
            lock (_lock)
                _localStorage.AddNotifications(list);
            _listener.UpdateNotifications(list);
        }

        #endregion

        private static IEnumerable<Guid> ChangedIds(INChangesetData changeset)
        {
            // A change with no new value is keyed by the id of its old value; an object changed
            // twice in one changeset is listed once.
            return changeset.Changes.Select(c => (c.New ?? c.Old).Id).Distinct();
        }

        /// <summary>
        /// The stored object with the local changesets not yet saved by the server over it, in
        /// the order they were made.
        /// </summary>
        private INObject ApplyLocalChanges(Guid id, INObject stored)
        {
            // Changes are collected changeset by changeset in the order made. For example, with C1
            // changing X, and C2 changing X and Y, the changes for X are C1's and then C2's, each
            // tagged with its changeset identity.
            var changes = _localChangesets
                .SelectMany(c => c.Changes.Where(x => (x.New ?? x.Old).Id == id).Select(x => new ObjectChange(c.Identity, x)))
                .ToList();
            // A null stored object with no local changes gives null.
            return _changeApplyCache.Apply(id, stored, changes);
        }

        private void RemoveLocalChangeset(INChangesetData changeset)
        {
            // Dropped from storage and memory together, and the cached results for this identity
            // are invalidated, so the next ApplyLocalChanges no longer includes it; the progress
            // and sync listeners are told last.
            _localStorage.RemoveLocalChangeset(changeset.Identity);
            _localChangesets.Remove(changeset);
            _changeApplyCache.InvalidateIdentity(changeset.Identity);
            _uploadProgressListener.OnChangesetRemoved(changeset.Identity);
            _syncStateProvider?.OnChangesetCompleted(changeset.Identity);
        }

        private void NotifyObjects(IReadOnlyList<INObject> objects)
        {
            // The access provider is updated before the listener hears of the objects, so security
            // asked from the listener already covers them.
            foreach (var obj in objects)
                _accessProvider.UpdateObject(obj);
            _listener.UpdateObjects(objects);
        }

        private INSettings LoadStoredSettings()
        {
            var keys = _localStorage.GetSettingsUserKeys().ToList();
            // With no stored keys at all, the settings are treated as never loaded and null is
            // returned, so the listener is not called.
            if (keys.Count == 0)
                return null;
            // Each key is read directly from storage and wrapped in a completed task, so the
            // result is gathered on the calling thread while the lock is held.
            return SettingsHelper.GetSettingsAsync(keys, key => Task.FromResult(_localStorage.GetSettings(key))).GetAwaiter().GetResult();
        }

        private void StoreSettings(INSettings settings)
        {
            // Written first, on every call, so stored keys exist even when the server sent no
            // personal or common settings.
            _localStorage.UpdateSettings(SETTINGS_LOADED_KEY, DSettingsCollection.Empty);
            foreach (var pair in settings.PersonalSettings)
                _localStorage.UpdateSettings(SettingsHelper.GetUserKeyByPersonId(pair.Key), pair.Value);
            foreach (var pair in settings.CommonSettings)
                _localStorage.UpdateSettings(SettingsHelper.GetUserKeyByOrganisationUnitId(pair.Key), pair.Value);
        }

        /// <summary>
        /// What client automation reads: the cached objects with their local changes (an object
        /// not in the cache is read from the server and kept), the cached metadata, people and
        /// units; new file bodies go to the local file storage, to be uploaded with the changeset.
        /// </summary>
        private sealed class CachedModifierBackend : IModifierBackend, IFileStorageHandler
        {
            private readonly DataProvider _provider;

            public CachedModifierBackend(DataProvider provider)
            {
                _provider = provider;
            }

            public Guid GetDatabaseId() => _provider._databaseId;
            public IReadOnlyDictionary<int, INType> GetTypes() => _provider._typesCache.Types;
            public IReadOnlyDictionary<Guid, INUserState> GetUserStates() => _provider._typesCache.UserStates;
            public IReadOnlyDictionary<int, INPerson> GetPeople() => _provider._localStorage.LoadPeople().ToDictionary(p => p.Id);
            public IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits() => _provider._localStorage.LoadOrganisationUnits().ToDictionary(u => u.Id);
            public INMetadata GetMetadata() => _provider._localStorage.LoadMetadata();
            public INPerson CurrentPerson() => _provider._localStorage.CurrentPerson();
            public IObjectSecurity GetObjectSecurity() => _provider.GetObjectSecurity();
            public IFileStorageHandler GetFileStorageHandler() => this;
            /// <summary>
            /// Without a subscription manager, the object's own subscriber list is used.
            /// </summary>
            public IReadOnlyCollection<int> GetSubscribers(INObject obj) => _provider._subscriptionManager?.GetSubscribers(obj) ?? obj.Subscribers;
            public Task<IReadOnlyCollection<int>> GetSubscribersAsync(INObject obj) => Task.FromResult(GetSubscribers(obj));
            public Task<INObject> GetObjectAsync(Guid id) => Task.FromResult(GetObject(id));
            /// <summary>
            /// Objects are fetched one at a time, so an object that cannot be found makes the whole
            /// call throw.
            /// </summary>
            public IEnumerable<INObject> GetObjects(Guid[] ids) => ids.Select(GetObject).ToList();

            public INObject GetObject(Guid id)
            {
                lock (_provider._lock)
                {
                    // The cached object with its local changes is used first; the lock is released
                    // before any server call.
                    var obj = _provider.ApplyLocalChanges(id, _provider._localStorage.LoadObject(id));
                    if (obj != null)
                        return obj;
                }
                // A blocking server read made outside the lock; an object the server does not
                // return ends the automation with an exception.
                var loaded = _provider._remoteObjectLoader.GetObjects(new[] { id })?.FirstOrDefault();
                if (loaded == null)
                    throw new InvalidOperationException("Object not found - " + id);
                // The loaded object is stored so later reads find it in the cache.
                lock (_provider._lock)
                    _provider._localStorage.UpdateObject(loaded);
                return loaded;
            }

            public Task PutFile(INFile file, IFileStorageProvider fileStorageProvider)
            {
                var storage = _provider._fileStorage;
                // A file body already present, or a provider with no file storage, leaves nothing
                // to copy.
                if (storage == null || storage.Exists(file.Id))
                    return Task.CompletedTask;
                // The body is copied synchronously into the local file storage and both streams
                // are closed; the returned task is always already complete.
                using (var source = fileStorageProvider.Open(file.Id))
                using (var target = storage.Create(file))
                    source.CopyTo(target);
                return Task.CompletedTask;
            }
        }
    }
}
