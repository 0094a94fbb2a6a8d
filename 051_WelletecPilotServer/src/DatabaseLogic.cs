/*
 * Serves as the server's central data logic: it authenticates people and manages counters, rules,
 * file archives, metadata, notifications, settings, object changesets and the organisation
 * structure on top of one shared IDatabase. Reads go through the storage pool's Reader or the
 * caching layer, while storage writes run inside UseWriterAsync or UseJournalWriterAsync
 * callbacks. An object changeset flows from ChangeAsync through ChangeWithJournallingAsync and
 * ChangeCoreAsync, where it is merged with stored objects, extended by dependent and automation
 * changes and validated, and then WriteChangesAsync persists objects, file links, the changeset
 * record and subscriptions before the cache and search index are updated. Organisation-unit and
 * person edits share an OrgStructureBuilder that gathers changed units and people, which are then
 * written with one shared LastChange value and reported to MetadataStorage.
 */
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.ActionsLogger;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Journal;
using Welletec.Pilot.Server.Journal.DAL;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using ActionsLogger;
    using Api;
    using Automation;
    using Authentication;
    using Common;
    using Core;
    using DataClasses;
    using DataClasses.Configuration;
    using DataModifier;
    using log4net;
    using Security;

#nullable enable

    /// <summary>
    /// Instance state is limited to the injected database, the configuration and an IP range
    /// parser; every other helper used by the methods below is created per call.
    /// </summary>
    public class DatabaseLogic : IDatabaseLogic
    {
        /// <summary>
        /// Protected so derived classes reach the same database; instance methods get their reader,
        /// writer, cache, file archive, security and metadata services through it.
        /// </summary>
        protected readonly IDatabase _database;
        /// <summary>
        /// Supplies the CheckChangeCreator flag given to ChangeValidator and the
        /// IgnoreUserActionsLogging flag given to UserActionLogger.
        /// </summary>
        private readonly IDatabaseLogicConfiguration _databaseLogicConfiguration;
        /// <summary>
        /// Used only by AuthAsync to check the caller's address against the person's AllowedIp.
        /// </summary>
        private readonly IpRangeParser _ipRangeParser = new IpRangeParser();
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabaseLogic));

        /// <summary>
        /// Journal callback that lets the org-structure code log through either the admin or the
        /// user action logger; old is null when a unit is created.
        /// </summary>
        private delegate Task LogOrgUnitChangeAsync(INOrganisationUnit? old, INOrganisationUnit @new, IJournalStorage journal);

        /// <summary>
        /// Person counterpart of the org-unit callback; old is null when a person is created.
        /// </summary>
        private delegate Task LogPersonChangeAsync(INPerson? old, INPerson @new, IJournalStorage journal);

        /// <summary>
        /// Collects, for a single WriteChangesAsync run, the object changes to save and the file
        /// bodies to delete once saving is done. Changes are keyed by object id in a
        /// SortedDictionary, so a later AddChangedObject for the same id replaces the earlier entry
        /// and ChangedObjectsIds come out in Guid order.
        /// </summary>
        private class DatabaseChangeInfo
        {
            private readonly List<Guid> _fileBodiesToDelete = new List<Guid>();
            private readonly SortedDictionary<Guid, DChange> _changedObjects = new SortedDictionary<Guid, DChange>();
            
            public IReadOnlyCollection<Guid> FileBodiesToDelete => _fileBodiesToDelete;
            public IReadOnlyCollection<Guid> ChangedObjectsIds => _changedObjects.Keys;
            public IReadOnlyCollection<DChange> ChangedObjects => _changedObjects.Values;
            
            public void AddFileBodiesToDelete(IEnumerable<Guid> fileBody)
            {
                _fileBodiesToDelete.AddRange(fileBody);
            }

            /// <summary>
            /// Called after the changeset row is written, so each saved object carries the new
            /// changeset id before ChangeCoreAsync hands the objects to the cache.
            /// </summary>
            public void SetLastChangesetId(long changesetId)
            {
                foreach (var change in _changedObjects.Values)
                {
                    change.New.LastChange = changesetId;
                }
            }
            
            /// <summary>
            /// ModifiedBy and ModifiedDate are stamped only when attributes or file snapshots
            /// differ; a change that differs in other respects keeps the earlier author and date.
            /// </summary>
            internal void AddChangedObject(DObject? old, DObject @new, Guid historyItemId, int modifiedBy, DateTime modifiedDate)
            {
                var change = new DChange(old, @new, historyItemId);
                
                if (IsModified(change))
                {
                    change.New.ModifiedBy = modifiedBy;
                    change.New.ModifiedDate = modifiedDate;
                }
                
                _changedObjects[@new.Id] = change;
            }

            private static bool IsModified(DChange change)
            {
                var comparison = Comparer.Compare(change.Old, change.New);
                return comparison.HasFlag(ComparisonChanges.Attributes) ||
                       comparison.HasFlag(ComparisonChanges.FileSnapshots);
            }
        }

        public DatabaseLogic(IDatabase database, IDatabaseLogicConfiguration databaseLogicConfiguration)
        {
            _database = database;
            _databaseLogicConfiguration = databaseLogicConfiguration;
        }

        /// <summary>
        /// Resolves the login to exactly one non-deleted person, then checks credentials and
        /// finally the client address. Order of checks: an unknown login or only deleted matches
        /// give InvalidCredentialsException, two or more live matches give AmbiguousLoginException,
        /// a person without positions is refused before any password check, and the IP range is
        /// checked only after AuthMethods.AuthAsync has succeeded.
        /// </summary>
        public async Task<INPerson> AuthAsync(
            string login,
            string password,
            ILdapAuth ldapAuth,
            IWindowsAuth? winAuth,
            ISecurityContext securityContext,
            IPEndPoint endpoint,
            AuthenticationMode availableAuthenticationMode)
        {
            // TryGetValue leaves peopleList null for an unknown login, which the next check turns
            // into the same message as a wrong password.
            _database.PeopleByLogin.TryGetValue(login, out var peopleList);
            if (peopleList == null)
                throw new InvalidCredentialsException("The user name or password is incorrect");

            // Deleted accounts may share a login with a live one, so they are dropped before the
            // uniqueness check.
            var people = peopleList.Where(p => p.IsDeleted == false).ToList();
            if (people.Count > 1)
                throw new AmbiguousLoginException("Could not find unique user", new PilotSecurityAccessDeniedException("The user name or password is incorrect"));

            var person = people.FirstOrDefault();

            if (person == null)
                throw new InvalidCredentialsException("The user name or password is incorrect");

            if (person.Positions.Count == 0)
                throw new PilotServerException("Person must hold the position");

            // The password validator is built on the pool reader and handed to
            // AuthMethods.AuthAsync together with the ldap and Windows authenticators (winAuth may
            // be null) and the allowed authentication mode.
            var validator = new PersonPasswordValidator(_database.ServerStoragePool.Reader);
            await AuthMethods.AuthAsync(person, password, securityContext, ldapAuth, winAuth, validator, availableAuthenticationMode);

            // Even with valid credentials the login fails when the endpoint address falls outside
            // the ranges parsed from AllowedIp.
            if (!_ipRangeParser.ValidateIpAddress(endpoint.Address, person.AllowedIp))
                throw new ClientAddressNotAllowedException("User endpoint is out of allowed IP range");

            return person;
        }

        public async Task<IEnumerable<DCounter>> GetCountersAsync()
        {
            return await _database.ServerStoragePool.Reader.GetCountersAsync();
        }

        public async Task UpdateCounterAsync(DCounter counter)
        {
            // Validation runs before a writer is taken, so an invalid counter never reaches
            // storage.
            PersistedInputValidator.Validate(counter);
            await _database.ServerStoragePool.UseWriterAsync(async writer =>
            {
                var provider = new CounterProvider(writer);
                await provider.UpdateCounterAsync(counter);
            });
        }

        public async Task DeleteCounterAsync(string counterName)
        {
            // Deletion by name only; the name itself is not validated here.
            await _database.ServerStoragePool.UseWriterAsync(async writer =>
            {
                var provider = new CounterProvider(writer);
                await provider.DeleteCounterAsync(counterName);
            });
        }

        public async Task CreateRulesAsync(DRule[] rules)
        {
            // The whole array is validated first, then every rule is added inside one writer
            // callback.
            PersistedInputValidator.Validate(rules);
            await _database.ServerStoragePool.UseWriterAsync(async writer =>
            {
                foreach (var rule in rules)
                {
                    await writer.AddRuleAsync(rule);
                }
            });
        }

        /// <summary>
        /// Collects changesets per rule while sharing one budget of totalLimit across all rules.
        /// Example: rules A, B, C with totalLimit 10; A returns 6 items so 4 remain, B returns 4 so
        /// 0 remain and C is never queried. Rules without changesets are left out of the result. A
        /// totalLimit of zero or less returns an empty list.
        /// </summary>
        public async Task<List<(Guid ruleId, DChangesetData[] changeset)>> GetChangesetsByRulesAsync(Guid[] rules, int totalLimit)
        {
            var resultList = new List<(Guid, DChangesetData[])>();
            int remainingNeeded = totalLimit;

            foreach (var rule in rules)
            {
                if (remainingNeeded <= 0)
                    break;

                // Each query is capped by what is left of the budget, so the total number of
                // changesets returned does not exceed totalLimit.
                var changes = await _database.ServerStoragePool.Reader.GetChangesetsByRuleAsync(rule, remainingNeeded);
                if (changes.Any())
                    resultList.Add((rule, changes.ToArray()));

                // A rule with no changesets subtracts zero and leaves the budget unchanged.
                remainingNeeded -= changes.Count; 
            }

            return resultList;
        }

        /// <summary>
        /// Unbounded variant: one reader query per rule, with rules that have no changesets
        /// omitted.
        /// </summary>
        public async Task<List<(Guid ruleId, DChangesetData[] changeset)>> GetChangesetsByRulesAsync(Guid[] rules)
        {
            var resultList = new List<(Guid ruleId, DChangesetData[] changeset)>();
            foreach (var rule in rules)
            {
                var changes = await _database.ServerStoragePool.Reader.GetChangesetsByRuleAsync(rule);
                if (changes.Any())
                    resultList.Add((rule, changes.ToArray()));
            }

            return resultList;
        }

        /// <summary>
        /// Accepting removes the changeset data row for that change and rule, so it no longer shows
        /// up in GetChangesetsByRulesAsync.
        /// </summary>
        public async Task AcceptChangeAsync(Guid changeId, Guid ruleId)
        {
            await _database.ServerStoragePool.UseWriterAsync(async writer =>
            {
                await writer.DeleteChangesetDataAsync(changeId, ruleId);
            });
        }

        /// <summary>
        /// The date is stored in UTC; the read methods below convert it back to local time.
        /// </summary>
        public async Task UpdateFileArchiveRecordAsync(Guid id, string newName, DateTime date, bool isWritable)
        {
            await _database.ServerStoragePool.UseWriterAsync(async writer =>
            {
                await writer.UpdateFileArchiveRecordAsync(id, newName, date.ToUniversalTime(), isWritable);
            });
        }

        /// <summary>
        /// Returns a materialised list of archive records with creation dates converted to local
        /// time.
        /// </summary>
        public async Task<List<DFileArchiveRecordData>> GetFileArchivesInfoAsync()
        {
            var faRecords = await _database.ServerStoragePool.Reader.GetFileArchivesAsync();
            return faRecords.Select(record => new DFileArchiveRecordData
            {
                Id = record.Id,
                Name = record.Name,
                CreationDate = record.CreationDate.ToLocalTime(),
                IsWritable = record.IsWritable,
            }).ToList();
        }

        /// <summary>
        /// Capacity here means the number of entries in each archive, queried one archive at a
        /// time; the result maps archive id to that count.
        /// </summary>
        public async Task<Dictionary<Guid, long>> FileArchiveCapacityAsync()
        {
            var faRecords = await GetFileArchivesInfoAsync();
            var results = new Dictionary<Guid, long>();
            foreach (var fa in faRecords)
            {
                var capacity = await _database.ServerStoragePool.Reader.CountFilesArchiveEntriesAsync(fa.Id);
                results[fa.Id] = capacity;
            }

            return results;
        }

        /// <summary>
        /// Static variant for callers that already hold a reader. The records are materialised with
        /// ToList, so the lazy projection returned here does not touch the reader when the caller
        /// enumerates it later.
        /// </summary>
        public static async Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(IServerStorageReader reader)
        {
            var faRecords = (await reader.GetFileArchivesAsync()).ToList();
            return faRecords.Select(record => new DFileArchiveRecordData
            {
                Id = record.Id,
                Name = record.Name,
                CreationDate = record.CreationDate.ToLocalTime(),
                IsWritable = record.IsWritable
            });
        }
        
        /// <summary>
        /// Opens a standalone reader on the database file at databaseFullPath, paired with the
        /// journal database whose file name DatabaseSettings derives from that path, and disposes
        /// it after loading, so no running IDatabase is needed.
        /// </summary>
        public static async Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(string databaseFullPath)
        {
            var serverStorageReader = new ServerStorageReader(databaseFullPath, new JournalStorageReader(DatabaseSettings.GetJournalDatabaseFilename(databaseFullPath), true));
            using (serverStorageReader)
            {
                return await GetFileArchivesInfoAsync(serverStorageReader);
            }
        }

        /// <summary>
        /// Replaces the metadata under a table lock with optimistic version checking. Inside one
        /// writer callback it locks the metadata table, loads the stored metadata, rejects a stale
        /// expectedVersion, validates the new metadata against the stored one, sets Version to
        /// stored + 1, journals the admin action and writes. Example: expectedVersion 5 while
        /// stored is 6 raises MetadataVersionConflictException; expectedVersion 6 writes version 7
        /// and returns 7.
        /// </summary>
        public async Task<long> UpdateMetadataAsync(string adminIpAddress, string adminLogin, DMetadata metadata, IAdminActionLogger adminActionLogger, long expectedVersion = 0)
        {
            PersistedInputValidator.Validate(metadata);
            var result = await _database.ServerStoragePool.UseWriterAsync(async (writer, journal) =>
            {
                // The lock is taken before loading so that the load, the version check and the
                // increment happen in one locked section of this writer.
                await writer.LockMetadataTableAsync();

                var localMetadata = await writer.LoadMetadataAsync();

                // Source version is 0 in case client does not support such functionality etc.
                if (expectedVersion != 0 && localMetadata.Version != expectedVersion)
                    throw new MetadataVersionConflictException($"Metadata was changed (version {localMetadata.Version}) after version {expectedVersion} the update is based on.");

                MetadataValidator.Check(metadata, localMetadata);

                metadata.Version = localMetadata.Version + 1;

                await adminActionLogger.LogMetadataChangeAsync(adminIpAddress, adminLogin, DateTime.UtcNow, journal);
                await writer.UpdateMetadataAsync(metadata);
                return metadata;
            });

            // MetadataStorage is notified only after the writer callback has completed without an
            // exception.
            _database.MetadataStorage.OnMetadataChanged(result);
            return result.Version;
        }

        public Task<DDatabaseInfo> GetDatabaseInfoAsync()
        {
            return _database.GetDatabaseInfoAsync();
        }

        public async Task SaveNotificationAsync(int personId, DNotificationChangeset notification)
        {
            // The notification is validated before it is stored under the person id.
            PersistedInputValidator.Validate(notification);
            await _database.ServerStoragePool.UseWriterAsync(async writer =>
            {
                await writer.InsertNotificationAsync(personId, notification);
            });
        }

        public async Task DeleteNotificationsAsync(int personId)
        {
            await _database.ServerStoragePool.UseWriterAsync(async writer =>
            {
                await writer.DeleteNotificationsAsync(personId);
            });
        }

        public async Task<IReadOnlyList<DNotificationChangeset>> GetNotificationsAsync(int personId)
        {
            return await _database.ServerStoragePool.Reader.GetNotificationsAsync(personId);
        }

        /// <summary>
        /// Entry point for object changesets; failures come back inside DatabaseAnswer rather than
        /// as exceptions, except for a null changesetData. Validation failures return before any
        /// listener is resolved. On success each post-commit listener from extensions, from
        /// IServerCommitActivity extensions and from automation scripts receives the committed
        /// changeset; on failure the IServerCommitActivity extensions and script
        /// ICommitCanceledListener activities receive the cancelled identity.
        /// </summary>
        public async Task<DatabaseAnswer<DatabaseChangeResult>> ChangeAsync(DChangesetData changesetData, INPerson? person, string? address)
        {
            if (changesetData == null)
                throw new ArgumentNullException("changesetData");

            try
            {
                PersistedInputValidator.Changeset(changesetData);
            }
            catch (Exception ex)
            {
                return new DatabaseAnswer<DatabaseChangeResult>(ex, changesetData.Identity);
            }

            // Listeners are resolved before the change runs. IServerCommitActivity instances go
            // into both the post-commit list and the cancel list, so they hear about either
            // outcome.
            var extensionPostCommitListeners = _database.ServerExtensionManager.Resolve<IPostCommitListener>().ToList();
            var extensionServerCommitListeners = _database.ServerExtensionManager.Resolve<IServerCommitActivity>().ToList();
            var scriptsActivityRegistry = _database.AutomationServiceProvider.GetService<IActivityRegistryService>();
            var scriptsPostCommitListeners = scriptsActivityRegistry.GetActivitiesOfType<IPostCommitListener>();
            var allListeners = new List<IPostCommitListener>(extensionPostCommitListeners);
            allListeners.AddRange(extensionServerCommitListeners);
            allListeners.AddRange(scriptsPostCommitListeners);

            try
            {
                // The retry counter starts at zero; ChangeWithJournallingAsync raises it on each
                // concurrency retry.
                var iteration = 0;
                var result = await ChangeWithJournallingAsync(changesetData, person, address, iteration);
                var answer = new DatabaseAnswer<DatabaseChangeResult>(result, changesetData.Identity);
                // The changeset passed to listeners keeps the client's creation data but carries
                // the final change list, including dependent and automation changes, with the
                // identity taken from the answer.
                var changesetDataResult = new DChangesetData(answer.Identity, changesetData.Created, changesetData.CreatorId, changesetData.Reason,
                    answer.Result.Changes.Select(x => x.Dto).ToList(), changesetData.Source, changesetData.ExtensionId);

                var databaseBackend = new Automation.DatabaseBackend(_database, person, new FileStorageHandler(_database.FileArchive));
                // Each listener call sits in its own try block, so a listener that throws from the
                // call is logged and the remaining listeners still run; the answer is returned
                // either way.
                foreach (var postCommitListener in allListeners)
                {
                    try
                    {
                        postCommitListener.PostCommitAsync(new ChangesetDataContext(changesetDataResult), databaseBackend);
                    }
                    catch (Exception e)
                    {
                        Logger.Error($"Failed to process post commit for {postCommitListener}", e);
                    }
                }

                return answer;
            }
            catch (Exception e)
            {
                // Script cancel listeners are fetched only on this failure path.
                var cancelListeners = scriptsActivityRegistry.GetActivitiesOfType<ICommitCanceledListener>();
                var commitCanceledListeners = new List<ICommitCanceledListener>(extensionServerCommitListeners);
                commitCanceledListeners.AddRange(cancelListeners);

                foreach (var commitCanceledListener in commitCanceledListeners)
                {
                    commitCanceledListener.CommitCanceledAsync(changesetData.Identity);
                }

                // The exception travels back in the answer, keyed by the client's changeset
                // identity.
                return new DatabaseAnswer<DatabaseChangeResult>(e, changesetData.Identity);
            }
        }

        /// <summary>
        /// Runs ChangeCoreAsync and journals the outcome. A null result is returned without
        /// journalling. On ConcurrentObjectChangeException it waits and calls itself again with the
        /// counter raised; any other exception is journalled with the client's changes as sent and
        /// an empty snapshot-deletion list, then rethrown to ChangeAsync.
        /// </summary>
        private async Task<DatabaseChangeResult?> ChangeWithJournallingAsync(
            DChangesetData changesetData,
            INPerson person,
            string? address,
            int iteration)
        {
            var timestampBefore = DateTime.Now;
            try
            {
                var result = await ChangeCoreAsync(changesetData, person);
                if (result == null)
                    return null;
                
                await JournalChangesAsync(changesetData, result.Changes, result.SnapshotsDeletionResults, null, person, address, timestampBefore);
                return result;
            }
            catch (ConcurrentObjectChangeException)
            {
                iteration++;
                Logger.Debug($"Concurrent change for {changesetData.Identity} by {person.Login}. Attempt: {iteration}");

                // exponential backoff: 100ms * 2^(iteration-1), 100 cap 10s
                var shift = Math.Min(iteration - 1, 7);
                // Worked values: iteration 1 gives shift 0 and 100 ms, 2 gives 200 ms, 4 gives 800
                // ms, 7 gives 6400 ms; from iteration 8 on the shift stays at 7, giving 12800 ms,
                // which the cap lowers to 10000 ms.
                var delay = 100L * (1L << shift);
                if (delay > 10000) delay = 10000;

                await Task.Delay((int)delay);
                // Each retry starts again from ChangeCoreAsync, so merging and validation are
                // repeated against the newest stored objects.
                return await ChangeWithJournallingAsync(changesetData, person, address, iteration);
            }
            catch(Exception e) 
            {
                await JournalChangesAsync(changesetData, changesetData.Changes, Array.Empty<SnapshotsDeletionResult>(), e, person, address, timestampBefore);
                throw;
            }
        }

        /// <summary>
        /// Turns the client's changeset into the final set of object changes and commits them.
        /// Order: idempotency check, cache refresh, merge onto stored objects, removal of no-op
        /// changes, dependent changes, integrity and access validation, automation, a second
        /// integrity check on the automation output, the write, then cache and search index
        /// updates.
        /// </summary>
        private async Task<DatabaseChangeResult?> ChangeCoreAsync(DChangesetData changes, INPerson person)
        {
            // An empty changeset is rejected; ChangeAsync reports this through the answer.
            if (changes.Changes.Count == 0)
                throw new ArgumentException("changes.Count");

            var reader = _database.ServerStoragePool.Reader;
            // An identity that was already committed is treated as a repeat: the stored changeset
            // is returned with empty change lists and nothing is written again.
            var existingChangeset = await reader.FindChangesetByIdentityAsync(changes.Identity);
            if (existingChangeset != null)
                return new DatabaseChangeResult(existingChangeset,
                        Array.Empty<INChange>(),
                        Array.Empty<DChange>(),
                        Array.Empty<Guid>(),
                        null);

            // The cache is brought up to the latest committed changeset, and the value returned is
            // the base handed to ConcurrentObjectLoader and to automation.
            var lastChange = await _database.CachingLayer.InvalidateToLastChangesetAsync();
            var simpleObjectLoader = new ObjectLoader(async id => await _database.CachingLayer.GetObjectAsync(id));
            var objectLoader = new ConcurrentObjectLoader(simpleObjectLoader, lastChange);
            var mergedChanges = await MergeChangeWithStoredObjectAsync(objectLoader, changes);
            // Changes whose merged result equals the stored object are dropped, so a resent or
            // redundant change writes nothing.
            mergedChanges = mergedChanges.Where(c => !Comparer.AreEqual(c.Old, c.New)).ToList();
            var changeDetector = new ServerChangesDetector(objectLoader, () => _database.Metadata, _database.ObjectSecurity);
            // Integrity is validated on the merged changes alone, while access is validated on the
            // larger set that includes dependent changes.
            var withDependentChanges = await changeDetector.GetDependentChangesAsync(mergedChanges, person);

            var changeValidator = new ChangeValidator(_database.ObjectSecurity, objectLoader, _database.MetadataStorage, _databaseLogicConfiguration.CheckChangeCreator);
            await changeValidator.ValidateIntegrityAsync(mergedChanges, person, changes.Identity, changes.ExtensionId);
            await changeValidator.ValidateAccessAsync(withDependentChanges, person, changes.Identity, _database.OrganisationUnits, changes.ExtensionId);

            var automationResult = await new AutomationChangeDetector().GetAutomationChangesAsync(changes.Identity, withDependentChanges, _database, person, lastChange);
            // When automation did anything its output replaces the change list, which is why
            // integrity is validated once more before writing.
            var resultChanges = automationResult.AnyAutomationDone ? automationResult.Changes : withDependentChanges;
            
            await changeValidator.ValidateIntegrityAsync(resultChanges, person, changes.Identity, changes.ExtensionId);

            var changeInfo = new DatabaseChangeInfo();
            // The write happens inside one writer callback; changeInfo is filled there and read
            // afterwards for caching and for the file bodies to report.
            var result = await _database.ServerStoragePool.UseWriterAsync(async (writer, journal) =>
            {
                // The backend is registered with the pending changes through ProvideChanges and
                // uses UnsupportedFileStorageHandler, so handlers given this backend work without
                // file storage.
                var backend = new ModifierBackend(new Automation.DatabaseBackend(_database, person, UnsupportedFileStorageHandler.Instanse));
                backend.Register(new ProvideChanges(resultChanges));
                return await WriteChangesAsync(writer, changeInfo, changes, resultChanges, person, backend, objectLoader);
            });

            if (result == null)
                return null;

            // Cache and search index are updated only when the writer callback produced a result.
            await _database.CachingLayer.AddChangesetToCacheAsync(result.Changeset, changeInfo.ChangedObjects);
            await _database.ServerSearchIndexUpdater.UpdateUpToChangesetAsync(result.Changeset.Id);
            // The result carries the final changes, the merged client changes and the file bodies
            // collected for permanent deletion.
            return new DatabaseChangeResult(result.Changeset, resultChanges, mergedChanges,
                changeInfo.FileBodiesToDelete, result.SnapshotsDeletionResults);
        }

        /// <summary>
        /// Persists one changeset inside an open writer. Specific handlers run first over every
        /// change; each change then becomes either a permanent deletion or an entry in changeInfo.
        /// Recorded objects are date-checked and trimmed to their snapshot limits, saved together
        /// with their previous LastChange, file links are updated, bodies of permanently deleted
        /// objects are removed, the changeset row is written and its id stamped on the objects, and
        /// subscriptions are synchronised.
        /// </summary>
        private async Task<ChangeResult> WriteChangesAsync(IServerStorage writer,
            DatabaseChangeInfo changeInfo,
            DChangesetData changesetData,
            IReadOnlyCollection<DChange> changes,
            INPerson person,
            IModifierBackend backend,
            IObjectLoader objectLoader)
        {
            // One UTC timestamp is shared by every object modified in this changeset, including
            // objects renamed by the name-conflict handler.
            var modifiedDate = DateTime.UtcNow;
            var snapshotsDeletionResults = new List<SnapshotsDeletionResult>();

            // For each change, handlers run in this order: numerator, lock, history item, name
            // conflict. The name-conflict handler reports renamed objects through a callback that
            // adds them to changeInfo with an empty history item id; its ToDictionary requires
            // each New.Id to appear only once in changes.
            var specificChangeHandler = new SpecificChangeHandlerAggregator(new ISpecificChangeHandler[]
            {
                new NumeratorChangeHandler(writer, backend),
                new LockChangeHandler(),
                new HistoryItemChangeHandler(writer, new ChangeByPositionCalculator(_database.ObjectSecurity, _database.OrganisationUnits, _database.MetadataStorage), person),
                new ConflictNameChangeHandler(objectLoader, changes.ToDictionary(x => x.New.Id, x => (INChange)x),
                    (old, renamed) => changeInfo.AddChangedObject(old, renamed, Guid.Empty, person.Id, modifiedDate))
            });

            foreach (var change in changes)
            {
                await specificChangeHandler.HandleAsync(change.New, change, _database.MetadataStorage, changesetData);
            }

            foreach (var change in changes)
            {
                // A permanently deleted object is replaced by a bare placeholder and its history
                // items are removed; every other change is recorded as it is.
                if (change.IsObjectPermanentlyDeleted())
                {
                    DeletePermanently(change.Old, changeInfo, person, modifiedDate);
                    await writer.DeleteHistoryItemsByObjectIdAsync(change.Old.Id);
                }
                else
                    changeInfo.AddChangedObject(change.Old, change.New, change.HistoryItemId, person.Id, modifiedDate);
            }

            // Each saved item pairs the change with the LastChange of its previous stored state, 0
            // for a new object, which UpdateObjectsAsync receives alongside the new state.
            var savingItems = new List<(DChange, long)>(changeInfo.ChangedObjects.Count);
            foreach (var change in changeInfo.ChangedObjects)
            {
                ValidateDateTime(change.New, changesetData.Identity);
                // Trimming happens before saving, so the saved object already has its outdated
                // snapshot files marked deleted.
                var snapshotsDeletionResult = await LimitSnapshotsAsync(change.New, writer);
                if (snapshotsDeletionResult != null)
                    snapshotsDeletionResults.Add(snapshotsDeletionResult);
                savingItems.Add((change, change.Old?.LastChange ?? 0));
            }

            await writer.UpdateObjectsAsync(savingItems);
            // File links are processed against the full change list after the objects are saved.
            await FilesRelatedChanges2MediatorAsync(writer, changesetData.Identity, changes);
            await RemoveFilesAndMediatorReferencesAsync(changeInfo.FileBodiesToDelete, writer);

            // The changeset record lists every object id in changeInfo, renamed and permanently
            // deleted objects included.
            var changeset = new DChangeset(changesetData.Identity, changeInfo.ChangedObjectsIds.ToArray());
            var newChangesetId = await writer.UpdateChangesetAsync(changeset, savingItems);
            changeInfo.SetLastChangesetId(newChangesetId);
            foreach (var change in changes)
            {
                // Subscriptions follow the changes list rather than changeInfo.
                await UpdateSubscriptionsAsync(change, writer);
            }

            // MetadataStorage learns of the new changeset before the writer callback returns.
            _database.MetadataStorage.OnLastChangesetChanged(changeset);
            return new ChangeResult(changeset, snapshotsDeletionResults);
        }

        /// <summary>
        /// Keeps the file archive and the mediator table, which links a file id to its object and
        /// archive, in step with the changeset. Each changed file needs an object in the changeset
        /// that references it; a file that is new and not found in an archive must be fully
        /// uploaded, its position equal to its size, before it is moved into an archive. The
        /// mediator link is then created or checked against the object and archive, and finally
        /// files removed by the changes are deleted.
        /// </summary>
        private async Task FilesRelatedChanges2MediatorAsync(IServerStorage writer, Guid changesetIdentity, IReadOnlyCollection<INChange> changes)
        {
            var changedFiles = changes.SelectMany(x => x.GetChangedFiles());
            var newFileIds = changes.SelectMany(x => x.GetNewFileIds()).AsHashSet();
            
            foreach (var changedFile in changedFiles)
            {
                // The first new object whose file ids include this file is taken as its owner.
                var relatedObject = changes.Select(x => x.New).FirstOrDefault(x => x.GetFilesIds().Any(id => id == changedFile.Id));
                if (relatedObject is null)
                    throw new ChangeObjectException($"File {changedFile.Id} is uploaded but not used in any object", changes.First().New.Id, changesetIdentity);

                var (isFaExists, faId) = await _database.FileArchive.ExistsAsync(changedFile.Id);
                // Only files that are new in this changeset and not found by ExistsAsync are moved
                // into an archive; for the others faId is the archive ExistsAsync reported.
                if (newFileIds.Contains(changedFile.Id) && !isFaExists)
                {
                    // Example: a 1000-byte file whose upload position is 600 is rejected as not
                    // uploaded.
                    if (await _database.FileArchive.GetFilePositionAsync(changedFile.Id) != changedFile.Size)
                        throw new ChangeObjectException($"File {changedFile.Id} is not uploaded", relatedObject.Id, changesetIdentity);
                    
                    faId = await _database.FileArchive.PutFileInArchiveAsync(changedFile.Dto.Body);
                }
                
                var (objId, fa) = await writer.GetFaInfoByFileAsync(changedFile.Id);
                // A pair of empty Guids means no mediator row exists yet, so one is added;
                // otherwise the existing row must name the same object and the same archive.
                if (objId == Guid.Empty && fa == Guid.Empty)
                    await writer.MediateAddFileToFileArchiveAsync(changedFile.Id, relatedObject.Id, faId);
                else
                {
                    if (objId != relatedObject.Id)
                        throw new ChangeObjectException($"New file {changedFile.Id} is already linked to different object {relatedObject.Id}", changes.First().New.Id, changesetIdentity);
                    if (fa != faId)
                        throw new ChangeObjectException($"Data inconsistency: file {changedFile.Id} is assigned to FA {faId} or does not exists, but mediator table indicates it should belong to FA {fa}", changes.First().New.Id, changesetIdentity);
                }
            }
            
            var removedFiles = changes.SelectMany(x => x.GetRemovedFiles());
            await RemoveFilesAndMediatorReferencesAsync(removedFiles, writer);
        }

        private async Task RemoveFilesAndMediatorReferencesAsync(
            IEnumerable<Guid> fileGuids,
            IServerStorage writer)
        {
            // For each id the body is removed from the archive first, then its mediator row.
            foreach (var fileId in fileGuids)
            {
                await _database.FileArchive.DeleteFileFromArchiveAsync(fileId);
                await writer.MediateRemoveFileFromFileArchiveAsync(fileId);
            }
        }

        /// <summary>
        /// Applies the object type's version limits. The limit configurations whose file extension
        /// ends any file name across the object's snapshots are gathered and the largest limit
        /// wins. The actual snapshot counts as one version, plus each previous snapshot not yet
        /// deleted. If the total exceeds the limit, the oldest surviving previous snapshots are
        /// marked deleted and their bodies removed, except bodies the actual snapshot still uses.
        /// Returns null whenever nothing is trimmed.
        /// </summary>
        private async Task<SnapshotsDeletionResult?> LimitSnapshotsAsync(DObject obj, IServerStorage writer)
        {
            var fileNames = new List<string>();
            if (_database.MetadataStorage.TypesCache.Types.TryGetValue(obj.TypeId, out var type))
            {
                if (type.TryGetVersionsLimitConfigurations(out var limitConfigurations))
                {
                    fileNames = obj.PreviousFileSnapshots.SelectMany(s => s.Files.Select(f => f.Name))
                        .Concat(obj.ActualFileSnapshot.Files.Select(f => f.Name)).Distinct().ToList();

                    var actualSnapshotsCount = obj.PreviousFileSnapshots.Count(s => !s.IsDeleted);
                    var deletedSnapshotsCount = obj.PreviousFileSnapshots.Count - actualSnapshotsCount;
                    // Worked example: 5 previous snapshots with 1 already deleted gives 4 live, 1
                    // deleted and a total of 5 versions.
                    var totalSnapshotsCount = actualSnapshotsCount + 1;

                    if (totalSnapshotsCount == 1)
                        return null;

                    // EndsWith ignores letter case, so a configured extension matches names
                    // regardless of case.
                    var versionLimitConfigurations = limitConfigurations
                        .Where(c => fileNames.Any(f => f.EndsWith(c.FileExtension, StringComparison.InvariantCultureIgnoreCase))).ToList();

                    if (!versionLimitConfigurations.Any())
                        return null;

                    var maxLimit = versionLimitConfigurations.Select(c => c.Limit).Max();
                    // A largest limit below 1 disables trimming.
                    if (maxLimit < 1)
                        return null;

                    if (totalSnapshotsCount <= maxLimit)
                        return null;

                    // Continuing the example with maxLimit 3: 5 − 3 = 2 snapshots are outdated,
                    // taken at indices 1 and 2, right after the one already deleted. Indexing from
                    // deletedSnapshotsCount relies on deleted previous snapshots occupying the
                    // start of the list.
                    var outdatedSnapshotsCount = totalSnapshotsCount - maxLimit;
                    for (int i = 0; i < outdatedSnapshotsCount; i++)
                    {
                        var outdatedSnapshot = obj.PreviousFileSnapshots[deletedSnapshotsCount + i];
                        foreach (var file in outdatedSnapshot.Files)
                        {
                            // Every file of an outdated snapshot is marked deleted, but a body
                            // still referenced by the actual snapshot stays in the archive and the
                            // mediator table.
                            file.IsDeleted = true;
                            if (obj.ActualFileSnapshot.Files.Any(f => f.Body.Id == file.Body.Id))
                                continue;

                            await writer.MediateRemoveFileFromFileArchiveAsync(file.Body.Id);
                            await _database.FileArchive.DeleteFileFromArchiveAsync(file.Body.Id);
                        }
                    }

                    return new SnapshotsDeletionResult(obj.Id, outdatedSnapshotsCount);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the object does not exist; an object the person cannot view comes back
        /// in its forbidden form.
        /// </summary>
        public async Task<DObject?> GetObjectAsync(Guid id, INPerson person)
        {
            var obs = await GetObjectsAsync(new[] { id }, person);
            return obs.FirstOrDefault();
        }

        /// <summary>
        /// Null or empty id arrays are rejected; missing objects are left out, so the result can be
        /// shorter than ids.
        /// </summary>
        public async Task<List<DObject>> GetObjectsAsync(Guid[] ids, INPerson person)
        {
            if (ids == null)
                throw new ArgumentNullException("ids");

            if (ids.Length == 0)
                throw new ArgumentException("ids.Length");

            return await LoadObjectsAsync(ids, person);
        }

        /// <summary>
        /// For each existing object returns a copy, the person's access level and the child types
        /// they may create under it; unknown ids are skipped, and a type missing from the cache
        /// yields no enabled child types.
        /// </summary>
        public async Task<List<(DObject, AccessLevel, List<int> EnabledChildTypes)>> GetObjectsWithAccessRightsAsync(Guid[] ids, INPerson person)
        {
            if (ids == null)
                throw new ArgumentNullException("ids");

            if (ids.Length == 0)
                throw new ArgumentException("ids.Length");

            var requestSubject = AccessSubject.ByPerson(person);
            var result = new List<(DObject, AccessLevel, List<int>)>();
            foreach (var id in ids)
            {
                var obj = await _database.CachingLayer.GetObjectAsync(id);
                if (obj is null)
                {
                    continue;
                }

                var accessLevel = await _database.ObjectSecurity.CalcAccessAsync(obj, requestSubject, AccessFlags.None);

                _database.MetadataStorage.TypesCache.Types.TryGetValue(obj.TypeId, out var objectType);
                var childTypes = objectType?.Children ?? new List<int>();
                var enabledTypes = new List<int>();
                foreach (var childType in childTypes)
                {
                    // Each child type of the object's type is checked separately with
                    // DemandCreateAsync.
                    if (await _database.ObjectSecurity.DemandCreateAsync(obj, childType, requestSubject))
                        enabledTypes.Add(childType);
                }

                // Without View access only the forbidden form is returned. Access records are
                // cleared on the returned object in both cases.
                var cloned = accessLevel.HasFlag(AccessLevel.View) ? obj.Clone() : obj.ToForbidden();
                cloned.Access.Clear();
                result.Add((cloned, accessLevel, enabledTypes));
            }

            return result;
        }

        public Task<IReadOnlyList<DChangeset>> GetChangesetsAsync(long first, long last)
        {
            return _database.CachingLayer.GetChangesetsAsync(first, last);
        }

        /// <summary>
        /// Unlike object loading, a missing history item is an error: the call fails with
        /// PilotServerNotFoundException at the first unknown id.
        /// </summary>
        public async Task<IEnumerable<DHistoryItem>> GetHistoryItemsAsync(Guid[] ids)
        {
            var reader = _database.ServerStoragePool.Reader;
            var result = new List<DHistoryItem>();
            foreach (var id in ids)
            {
                var item = await reader.GetHistoryItemAsync(id);
                if (item == null)
                    throw new PilotServerNotFoundException($"HistoryItem {id} does not exist");
                result.Add(item);
            }

            return result;
        }

        public async Task<IEnumerable<AccessRecord>> LoadAccessRecordsAsync(
            Guid objectId, 
            INPerson person, 
            bool ignoreSecretInfo = false)
        {
            // The object must exist and be viewable by person; the records include inheritable
            // ones and are computed with an empty map of pending changes.
            var obj = await GetViewableObjectAsync(objectId, person);

            return await _database.ObjectSecurity.GetAccessRecordsWithInheritableAsync(obj, new Dictionary<Guid, INChange>(), ignoreSecretInfo);
        }

        /// <summary>
        /// Access is computed for subject, which may differ from person; person only has to be able
        /// to view the object.
        /// </summary>
        public async Task<AccessLevel> CalcAccessAsync(Guid objectId, INPerson person, IAccessSubject subject, AccessFlags flags)
        {
            var obj = await GetViewableObjectAsync(objectId, person);
            return await _database.ObjectSecurity.CalcAccessAsync(obj, subject, flags);
        }

        /// <summary>
        /// Shared guard: a missing object and missing View access both throw, unlike
        /// LoadObjectAsync, which returns the forbidden form.
        /// </summary>
        private async Task<DObject> GetViewableObjectAsync(Guid objectId, INPerson person)
        {
            var obj = await _database.CachingLayer.GetObjectAsync(objectId);

            if (obj == null)
                throw new PilotServerNotFoundException($"Object {objectId} not found");

            var access = await _database.ObjectSecurity.CalcAccessAsync(obj, AccessSubject.ByPerson(person), AccessFlags.None);

            if (!access.HasFlag(AccessLevel.View))
                throw new PilotServerAccessDeniedException($"Access denied. Object id: {objectId}");

            return obj;
        }

        /// <summary>
        /// Rebases each client change on the stored object. A creation (Old null) must not find a
        /// stored object, and an update must find one. For an existing object a new DChange is
        /// built whose Old is the stored state and whose New is the client change applied to it;
        /// any exception from ApplyTo is rethrown as ChangeObjectException for that object.
        /// </summary>
        private static async Task<List<DChange>> MergeChangeWithStoredObjectAsync(IObjectLoader loader, DChangesetData changes)
        {
            var mergedChanges = new List<DChange>();

            foreach (var change in changes.Changes)
            {
                // reset lastChange to prevent concurrency conflict by changing list of changes with the same object
                change.New.LastChange = 0L;
                if (change.Old != null)
                    change.Old.LastChange = 0L;

                var storedObject = await loader.LoadObjectAsync(change.New.Id);
                if (change.Old == null && storedObject != null)
                    throw new ChangeObjectException($"Object with id {change.New.Id} already exists", change.New.Id,
                        changes.Identity, ChangeObjectErrorKind.ObjectAlreadyExists);

                if (storedObject == null)
                {
                    if (change.Old != null)
                        throw new ChangeObjectException($"Object with id {change.New.Id} does not exist",
                            change.New.Id, changes.Identity, ChangeObjectErrorKind.ObjectNotExists);

                    mergedChanges.Add(change);
                }
                else
                {
                    try
                    {
                        // The stored object's Dto becomes Old, so later comparisons and validation
                        // run against the stored state rather than the client's view of it.
                        mergedChanges.Add(new DChange(storedObject.Dto, storedObject.ApplyTo(change), change.HistoryItemId));
                    }
                    catch (Exception e)
                    {
                        throw new ChangeObjectException(e.Message, change.New.Id, changes.Identity);
                    }
                }
            }

            return mergedChanges;
        }

        /// <summary>
        /// Two snapshots of one object may not share a Created timestamp.
        /// </summary>
        private static void ValidateDateTime(INObject obj, Guid changesetIdentity)
        {
            if (obj.AllSnapshots()
                .GroupBy(c => c.Created)
                .Any(grp => grp.Count() > 1))
                throw new ChangeObjectException($"Duplicated snapshot created datetime in object id = {obj.Id}", obj.Id,
                    changesetIdentity);
        }

        /// <summary>
        /// Queues all file bodies of the object for deletion and records a change to a fresh
        /// DObject holding only the id and a DeletedPermanently state stamped with the person and
        /// their first position; person.Positions must not be empty, since First() throws
        /// otherwise.
        /// </summary>
        private static void DeletePermanently(DObject obj, DatabaseChangeInfo changeInfo, INPerson person, DateTime modifiedDate)
        {
            changeInfo.AddFileBodiesToDelete(obj.GetObjectFileBodies());
            var cleared = new DObject
            {
                Id = obj.Id,
            };
            cleared.StateInfo.SetState(
                state: ObjectState.DeletedPermanently,
                personId: person.Id,
                positionId: person.Positions.First());
            changeInfo.AddChangedObject(obj, cleared, Guid.Empty, person.Id, modifiedDate);
        }

        /// <summary>
        /// A missing Old counts as having no subscribers, and only differences are written.
        /// Example: old {1, 2} and new {2, 3} add 3 and remove 1.
        /// </summary>
        private async Task UpdateSubscriptionsAsync(DChange change, IServerStorage writer)
        {
            var oldSubscribers = new HashSet<int>(change.Old?.Subscribers ?? new HashSet<int>());
            var newSubscribers = new HashSet<int>(change.New.Subscribers);
            if (oldSubscribers.SetEquals(newSubscribers))
                return;

            var addedSubscribers = newSubscribers.Except(oldSubscribers);
            var removedSubscribers = oldSubscribers.Except(newSubscribers);
            foreach (var addedSubscriber in addedSubscribers)
            {
                await writer.AddSubscriptionAsync(change.New.Id, addedSubscriber);
            }

            foreach (var removedSubscriber in removedSubscribers)
            {
                await writer.RemoveSubscriptionAsync(change.New.Id, removedSubscriber);
            }
        }

        /// <summary>
        /// Loads objects one at a time for a single access subject and drops ids that do not exist.
        /// </summary>
        private async Task<List<DObject>> LoadObjectsAsync(Guid[] ids, INPerson person)
        {
            var accessSubject = AccessSubject.ByPerson(person);
            var result = new List<DObject>(ids.Length);
            foreach (var id in ids)
            {
                var obj = await LoadObjectAsync(id, accessSubject);
                if (obj != null)
                    result.Add(obj);
            }

            return result;
        }

        /// <summary>
        /// Writes the user action journal entry for the changeset, plus a snapshot-deletion entry
        /// when any snapshots were trimmed, inside a journal writer, then hands the changeset, the
        /// exception and the elapsed time to ObjectChangeLogger.
        /// </summary>
        private async Task JournalChangesAsync(
            DChangesetData changesetData,
            IReadOnlyCollection<INChange> changes,
            IReadOnlyCollection<SnapshotsDeletionResult> snapshotsDeletionResults,
            Exception? exception,
            INPerson person,
            string? address,
            DateTime timestampBefore)
        {
            var timestampAfter = DateTime.UtcNow;
            await _database.ServerStoragePool.UseJournalWriterAsync(async journal =>
            {
                var logger = new UserActionLogger(_database, _databaseLogicConfiguration.IgnoreUserActionsLogging);
                await logger.LogChangesAsync(address, changesetData.Identity, timestampAfter, changes, person, exception, journal);
                if (snapshotsDeletionResults.Any())
                    await logger.LogSnapshotsDeletionAsync(address, timestampAfter, snapshotsDeletionResults, person, journal);

                _database.ObjectChangeLogger.LogAsync(changesetData, exception, _database, person, timestampAfter - timestampBefore);
            });
        }

        /// <summary>
        /// Objects the subject cannot view come back in forbidden form instead of being omitted.
        /// </summary>
        private async Task<DObject?> LoadObjectAsync(Guid id, IAccessSubject accessSubject)
        {
            var obj = await _database.CachingLayer.GetObjectAsync(id);
            if (obj == null)
                return null;

            var accessLevel = await _database.ObjectSecurity.CalcAccessAsync(obj, accessSubject, AccessFlags.None);
            if (!accessLevel.HasFlag(AccessLevel.View))
                obj = obj.ToForbidden();

            return obj;
        }

        /// <summary>
        /// An unknown object yields an empty collection rather than an error.
        /// </summary>
        public async Task<IReadOnlyCollection<int>> GetSubscribersAsync(Guid objId)
        {
            var obj = await _database.CachingLayer.GetObjectAsync(objId);
            if (obj == null)
                return Array.Empty<int>();

            return await GetSubscribersAsync(_database, obj);
        }

        /// <summary>
        /// Union of the object's own subscribers and those stored for its Context, without
        /// duplicates.
        /// </summary>
        public static async Task<IReadOnlyCollection<int>> GetSubscribersAsync(IDatabase database, INObject obj)
        {
            var result = new HashSet<int>(obj.Subscribers);
            result.UnionWith(await database.ServerStoragePool.Reader.GetSubscribersAsync(obj.Context));
            return result;
        }

        /// <summary>
        /// The four org-structure wrappers differ only in their logger: admin variants log address
        /// and login, user variants log address and the changing person, and each entry takes its
        /// UTC timestamp at logging time.
        /// </summary>
        public Task<DOrgStructureChangeResult> ChangeOrganisationUnitsByServerAdminAsync(
            DOrganisationUnitChangeset changeset,
            string adminIpAddress,
            string adminLogin,
            IAdminActionLogger adminActionLogger)
        {
            return ChangeOrganisationUnitsAsync(changeset,
                (old, @new, journal) => adminActionLogger.LogOrgUnitChangeAsync(adminIpAddress, adminLogin, DateTime.UtcNow, old, @new, journal),
                (old, @new, journal) => adminActionLogger.LogPersonChangeAsync(adminIpAddress, adminLogin, DateTime.UtcNow, old, @new, journal));
        }

        public Task<DOrgStructureChangeResult> ChangeOrganisationUnitsByUserAsync(
            DOrganisationUnitChangeset changeset,
            string ipAddress,
            INPerson changedByPerson,
            IUserActionLogger userActionLogger)
        {
            return ChangeOrganisationUnitsAsync(changeset,
                (old, @new, journal) => userActionLogger.LogOrgUnitChangeAsync(ipAddress, DateTime.UtcNow, old, @new, changedByPerson, journal),
                (old, @new, journal) => userActionLogger.LogPersonChangeAsync(ipAddress, DateTime.UtcNow, old, @new, changedByPerson, journal));
        }

        public Task<DOrgStructureChangeResult> ChangePeopleByServerAdminAsync(
            DPersonChangeset changeset,
            string adminIpAddress,
            string adminLogin,
            IAdminActionLogger adminActionLogger)
        {
            return ChangePeopleAsync(changeset,
                (old, @new, journal) => adminActionLogger.LogOrgUnitChangeAsync(adminIpAddress, adminLogin, DateTime.UtcNow, old, @new, journal),
                (old, @new, journal) => adminActionLogger.LogPersonChangeAsync(adminIpAddress, adminLogin, DateTime.UtcNow, old, @new, journal));
        }

        public Task<DOrgStructureChangeResult> ChangePeopleByUserAsync(
            DPersonChangeset changeset,
            string ipAddress,
            INPerson changedByPerson,
            IUserActionLogger userActionLogger)
        {
            return ChangePeopleAsync(changeset,
                (old, @new, journal) => userActionLogger.LogOrgUnitChangeAsync(ipAddress, DateTime.UtcNow, old, @new, changedByPerson, journal),
                (old, @new, journal) => userActionLogger.LogPersonChangeAsync(ipAddress, DateTime.UtcNow, old, @new, changedByPerson, journal));
        }

        /// <summary>
        /// Builds, without writing anything, a person changeset that refreshes directory data. An
        /// updater is looked up for each person matching shouldSync; then each person with an
        /// updater is cloned, updated and paired with the current data. A change entry is created
        /// for each such person whether or not Update reported a difference.
        /// </summary>
        public async Task<DPersonChangeset> SyncPeopleAsync(Func<INPerson, bool> shouldSync)
        {
            Logger.Info("Sync people started");

            var updaters = new Dictionary<int, ISyncPersonUpdater>();
            var people = _database.People;

            // Directory lookups run one person at a time; a person whose lookup fails or finds
            // nothing gets no updater and no change.
            foreach (var person in _database.People.Values.Where(shouldSync))
            {
                var updater = await GetPersonUpdaterAsync(_database.DomainInfoProvider, person);
                if (updater != null)
                    updaters[person.Id] = updater;
            }

            var changes = new List<DPersonChangeData>();

            foreach (var person in people.Values)
            {
                if (!updaters.TryGetValue(person.Id, out var updater))
                    continue;
                var updated = person.Clone();
                updater.Update(updated);
                var change = new DPersonChangeData(person.Dto, updated);
                changes.Add(change);
            }

            Logger.Info($"Found {changes.Count} people to sync with LDAP.");

            return new DPersonChangeset(changes.ToArray());
        }

        /// <summary>
        /// Incremental read: only units whose LastChange is greater than lastKnownChange are
        /// returned, so passing 0 returns every unit with a LastChange above 0.
        /// </summary>
        public List<DOrganisationUnit> GetOrganisationUnits(long lastKnownChange)
        {
            return _database.OrganisationUnits
                .Select(x => x.Value.Dto)
                .Where(x => x.LastChange > lastKnownChange)
                .ToList();
        }

        /// <summary>
        /// Same incremental rule for people, based on each person's LastChange.
        /// </summary>
        public List<DPerson> GetPeople(long lastKnownChange)
        {
            return _database.People
                .Select(x => x.Value.Dto)
                .Where(x => x.LastChange > lastKnownChange)
                .ToList();
        }

        /// <summary>
        /// Applies an org-unit changeset under locks on both the people and org-unit tables. All
        /// units written in one call share one LastChange, and all people another, each one more
        /// than the value its Invalidate call returned. The builder records every unit and person
        /// touched, including people whose positions were recomputed; people whose data ends up
        /// equal to the old value are not written. MetadataStorage is notified after the writer
        /// callback completes, and only for non-empty lists.
        /// </summary>
        private async Task<DOrgStructureChangeResult> ChangeOrganisationUnitsAsync(
            DOrganisationUnitChangeset changeset,
            LogOrgUnitChangeAsync logOrgUnitChangeAsync,
            LogPersonChangeAsync logPersonChangeAsync)
        {
            PersistedInputValidator.Validate(changeset);
            (var resultOrgUnits, var resultPeople) = await _database.ServerStoragePool.UseWriterAsync(async (writer, journal) =>
            {
                await writer.LockPeopleTableAsync();
                await writer.LockOrgUnitTableAsync();

                // Example: if InvalidateOrgUnitsAsync returns 41, every unit written here gets
                // LastChange 42, so GetOrganisationUnits(41) returns exactly these.
                var nextOrgUnitLastChange = await _database.InvalidateOrgUnitsAsync(writer) + 1;
                var nextPersonLastChange = await _database.InvalidatePeopleAsync(writer) + 1;

                var orgStructureBuilder = new OrgStructureBuilder(_database.OrganisationUnits, _database.People);
                ChangeOrganisationUnitsCore(changeset, orgStructureBuilder);

                var updatedOrgUnits = new List<DOrganisationUnit>();
                var updatedPeople = new List<DPerson>();

                var changedOrgUnits = orgStructureBuilder.GetChangedOrgUnits();
                foreach (var change in changedOrgUnits)
                {
                    var @new = change.New.Dto;
                    @new.LastChange = nextOrgUnitLastChange;

                    await writer.UpdateOrganisationUnitAsync(@new);
                    await logOrgUnitChangeAsync(change.Old, change.New, journal);
                    updatedOrgUnits.Add(@new);
                }

                var changedPeople = orgStructureBuilder.GetChangedPeople();
                foreach (var change in changedPeople.Values)
                {
                    var @new = change.Person;
                    if (@new.Equals(change.Old))
                        continue;

                    @new.LastChange = nextPersonLastChange;

                    await writer.UpdatePersonDataAsync(@new);
                    await logPersonChangeAsync(change.Old, @new, journal);
                    updatedPeople.Add(@new);
                }

                return (updatedOrgUnits, updatedPeople);
            });

            if (resultOrgUnits.Any())
                _database.MetadataStorage.OnOrganisationUnitsChanged(resultOrgUnits);

            if (resultPeople.Any())
                _database.MetadataStorage.OnPeopleChanged(resultPeople);

            return new DOrgStructureChangeResult(resultPeople, resultOrgUnits);
        }

        /// <summary>
        /// Same locking and LastChange scheme as ChangeOrganisationUnitsAsync, but starting from
        /// person changes; deleting people can also change org units. Each changed person goes
        /// through UpdatePersonAsync, which also writes password-only changes.
        /// </summary>
        private async Task<DOrgStructureChangeResult> ChangePeopleAsync(
            DPersonChangeset changeset,
            LogOrgUnitChangeAsync logOrgUnitChangeAsync,
            LogPersonChangeAsync logPersonChangeAsync)
        {
            PersistedInputValidator.Validate(changeset);
            (var resultOrgUnits, var resultPeople) = await _database.ServerStoragePool.UseWriterAsync(async (writer, journal) =>
            {
                await writer.LockPeopleTableAsync();
                await writer.LockOrgUnitTableAsync();

                var nextOrgUnitLastChange = await _database.InvalidateOrgUnitsAsync(writer) + 1;
                var nextPersonLastChange = await _database.InvalidatePeopleAsync(writer) + 1;

                var orgStructureBuilder = new OrgStructureBuilder(_database.OrganisationUnits, _database.People);
                ChangePeopleCore(changeset, orgStructureBuilder);

                var updatedOrgUnits = new List<DOrganisationUnit>();
                var updatedPeople = new List<DPerson>();

                var changedOrgUnits = orgStructureBuilder.GetChangedOrgUnits();
                foreach (var change in changedOrgUnits)
                {
                    var @new = change.New.Dto;
                    @new.LastChange = nextOrgUnitLastChange;

                    await writer.UpdateOrganisationUnitAsync(@new);
                    await logOrgUnitChangeAsync(change.Old, @new, journal);
                    updatedOrgUnits.Add(@new);
                }

                var changedPeople = orgStructureBuilder.GetChangedPeople();
                foreach (var personInfo in changedPeople)
                {
                    // UpdatePersonAsync returns false for a password-only update, so such a person
                    // is written but neither returned nor journalled.
                    if (await UpdatePersonAsync(writer, personInfo.Key, personInfo.Value.Old, personInfo.Value.Person, personInfo.Value.PasswordHash, nextPersonLastChange))
                    {
                        updatedPeople.Add(personInfo.Value.Person);
                        await logPersonChangeAsync(personInfo.Value.Old, personInfo.Value.Person, journal);
                    }
                }

                return (updatedOrgUnits, updatedPeople);
            });

            if (resultPeople.Any())
                _database.MetadataStorage.OnPeopleChanged(resultPeople);
            if (resultOrgUnits.Any())
                _database.MetadataStorage.OnOrganisationUnitsChanged(resultOrgUnits);

            return new DOrgStructureChangeResult(resultPeople, resultOrgUnits);
        }

        /// <summary>
        /// Applies org-unit changes to the builder in memory. Deletion flags are first spread to
        /// descendants, each change is rebased on the stored unit and validated, and then either
        /// added as a new unit with the next free id or assigned onto the existing unit with its
        /// parent links moved. People affected by any change are gathered and their positions
        /// recomputed once at the end.
        /// </summary>
        private static void ChangeOrganisationUnitsCore(DOrganisationUnitChangeset changeset, OrgStructureBuilder orgStructureBuilder)
        {
            var changes = WithDependentChanges(changeset.Changes, orgStructureBuilder);
            var mergedChanges = MergeChangesToStoredOrgUnit(changes, orgStructureBuilder);
            // New ids continue after the largest existing id: with ids 0, 3 and 7, two new units
            // receive 8 and 9; DefaultIfEmpty(0) makes an empty structure start at 1.
            var nextOrgUnitId = orgStructureBuilder.EnumerateOrgUnits().Select(x => x.Id).DefaultIfEmpty(0).Max();
            var affectedPeople = new HashSet<int>();

            foreach (var change in mergedChanges)
            {
                ValidateChange(change, orgStructureBuilder);

                if (change.Old == null)
                {
                    change.New.Id = ++nextOrgUnitId;
                    // A new unit whose assigned id equals its requested ParentId would be its own
                    // parent.
                    if (change.New.Id == change.New.ParentId)
                        throw new PilotServerException("OrgUnit Id == ParentId");

                    orgStructureBuilder.AddOrgUnit(change.New);
                    // Creating a unit also registers it in its parent's Children, so ParentId must
                    // name a unit the builder knows.
                    var parent = orgStructureBuilder.RequestOrgUnitChanging(change.New.ParentId);
                    parent.Children.Add(change.New.Id);
                }
                else
                {
                    var current = orgStructureBuilder.RequestOrgUnitChanging(change.New.Id);
                    change.New.AssignTo(current);

                    if (change.Old.ParentId != change.New.ParentId)
                    {
                        // A ParentId of -1 means no parent, so there is nothing to detach from or
                        // attach to.
                        if (change.Old.ParentId != -1)
                        {
                            var parent = orgStructureBuilder.RequestOrgUnitChanging(change.Old.ParentId);
                            if (!parent.Children.Remove(change.New.Id))
                                throw new PilotServerException($"OrgUnit with Id = {change.New.Id} is not a child of {change.Old.ParentId}");
                        }

                        if (change.New.ParentId != -1)
                        {
                            var newParent = orgStructureBuilder.RequestOrgUnitChanging(change.New.ParentId);
                            if (newParent.Children.Contains(change.New.Id))
                                throw new PilotServerException($"OrgUnit with Id = {change.New.Id} is already a child of {change.New.ParentId}");

                            // If the path to the new parent already contains this unit, the move
                            // would place the unit under its own descendant and form a cycle.
                            if (orgStructureBuilder.FindPathToOrgUnit(change.New.ParentId).Contains(change.New.Id))
                                throw new PilotServerException($"Found recursion in org unit tree with ID = {change.New.Id}");

                            newParent.Children.Add(change.New.Id);
                        }
                    }
                }

                affectedPeople.UnionWith(GetAffectedPeople(change, orgStructureBuilder));
            }

            // Positions are rebuilt once after all changes, so a person touched by several changes
            // is recomputed against the final structure.
            InvalidatePeople(affectedPeople, orgStructureBuilder);
        }

        /// <summary>
        /// Recomputes Positions, Groups, BossOf and AllOrgUnits from scratch for the given people
        /// by scanning every org unit. The main position is inserted first, permanent vice
        /// positions and an active vice position are appended, group memberships go to Groups, and
        /// AllOrgUnits becomes the union of the paths to every position and group. People outside
        /// affectedPeople are left untouched.
        /// </summary>
        internal static void InvalidatePeople(HashSet<int> affectedPeople, OrgStructureBuilder orgStructureBuilder)
        {
            var personsDict = new Dictionary<int, DPerson>();
            foreach (var person in affectedPeople)
            {
                var dPerson = orgStructureBuilder.RequestPersonChanging(person);
                dPerson.Positions.Clear();
                dPerson.Groups.Clear();
                dPerson.BossOf.Clear();
                dPerson.AllOrgUnits.Clear();
                personsDict[person] = dPerson;
            }

            foreach (var orgUnit in orgStructureBuilder.EnumerateOrgUnits())
            {
                if (orgUnit.Person != -1 && personsDict.TryGetValue(orgUnit.Person, out var person))
                {
                    SetOnPosition(person, orgUnit, true);
                }

                foreach (var permanentVicePersonId in orgUnit.PermanentVicePersons)
                {
                    if (personsDict.TryGetValue(permanentVicePersonId, out var permanentVicePerson))
                    {
                        SetOnPosition(permanentVicePerson, orgUnit, false);
                    }
                }

                // The active vice person is looked up only when one of the unit's vice persons is
                // being recomputed, and only the single vice chosen by TryGetActiveVicePersonId
                // gets the position.
                if (orgUnit.VicePersons.Any(personsDict.ContainsKey) && TryGetActiveVicePersonId(orgUnit, orgStructureBuilder, out var activeVicePersonId))
                {
                    if (personsDict.TryGetValue(activeVicePersonId, out var activeVicePerson))
                    {
                        SetOnPosition(activeVicePerson, orgUnit, false);
                    }
                }

                foreach (var personId in orgUnit.GroupPersons)
                {
                    if (personsDict.TryGetValue(personId, out var groupPerson))
                    {
                        groupPerson.Groups.Add(orgUnit.Id);
                    }
                }
            }

            foreach (var person in personsDict.Values)
            {
                foreach (var unitId in person.Positions.Union(person.Groups))
                {
                    var path = orgStructureBuilder.FindPathToOrgUnit(unitId);
                    person.AllOrgUnits.UnionWith(path);
                }
            }
        }

        private static void SetOnPosition(DPerson person, INOrganisationUnit orgUnit, bool isMainPosition)
        {
            // Index 0 keeps the main position first in Positions; other positions go to the end. A
            // boss position makes the person boss of the position's parent unit.
            person.Positions.Insert(isMainPosition ? 0 : person.Positions.Count, orgUnit.Id);

            if (orgUnit.IsBoss)
            {
                person.BossOf.Add(orgUnit.ParentId);
            }
        }

        /// <summary>
        /// When a change flips IsDeleted on an existing unit, each descendant whose flag differs
        /// gets its own change to the same value, so deleting or restoring a department cascades
        /// down. These descendant changes are placed before the triggering change. The walk starts
        /// from the new children list and continues through the stored children of each visited
        /// unit.
        /// </summary>
        private static IReadOnlyList<DOrganisationUnitChangeData> WithDependentChanges(
            IReadOnlyList<DOrganisationUnitChangeData> changes,
            OrgStructureBuilder orgStructureBuilder)
        {
            var result = new List<DOrganisationUnitChangeData>();
            foreach (var change in changes)
            {
                if (change.Old != null && change.Old.IsDeleted != change.New.IsDeleted)
                {
                    var stack = new Stack<int>(change.New.Children);
                    while (stack.Any())
                    {
                        var orgUnitId = stack.Pop();
                        var orgUnitToUpdate = orgStructureBuilder.GetOrgUnit(orgUnitId);
                        var dOrgUnitToUpdate = orgUnitToUpdate.Clone();
                        if (dOrgUnitToUpdate.IsDeleted != change.New.IsDeleted)
                        {
                            dOrgUnitToUpdate.IsDeleted = change.New.IsDeleted;
                            result.Add(new DOrganisationUnitChangeData(orgUnitToUpdate.Dto, dOrgUnitToUpdate));
                        }

                        foreach (var childId in orgUnitToUpdate.Children)
                        {
                            stack.Push(childId);
                        }
                    }
                }

                result.Add(change);
            }

            return result;
        }

        /// <summary>
        /// Enforces the org-structure rules on a merged change and throws PilotServerException at
        /// the first broken one: a created unit may not be deleted, the root (id 0) cannot be
        /// deleted, positions cannot sit directly on the root, only positions carry people and
        /// IsBoss, vice lists must be free of duplicates and disjoint, only groups carry group
        /// persons, deleted units accept no new people, a person holds one main position, and the
        /// parent's kind must fit the child's kind.
        /// </summary>
        private static void ValidateChange(
            DOrganisationUnitChangeData change,
            OrgStructureBuilder orgStructureBuilder)
        {
            if (change.Old == null && change.New.IsDeleted)
            {
                throw new PilotServerException("Can not create organization unit with IsDeleted = true.");
            }

            if (change.New.Id == 0 && change.New.IsDeleted)
            {
                throw new PilotServerException("Root organization unit can not be deleted.");
            }

            if (change.Old == null && change.New.ParentId == 0 && change.New.Kind == OrgUnitKind.Position)
            {
                throw new PilotServerException("Position can not be created on org structure root");
            }

            if (change.New.Kind != OrgUnitKind.Position)
            {
                if (change.New.Person != -1 || change.New.VicePersons.Any() || change.New.PermanentVicePersons.Any())
                    throw new PilotServerException("Can't set person on department");

                if (change.New.IsBoss)
                    throw new PilotServerException("IsBoss can be set only for positions");
            }

            if (change.New.Kind.Equals(OrgUnitKind.Position))
            {
                if (change.New.VicePersons.GroupBy(x => x).Any(i => i.Count() > 1))
                    throw new PilotServerException("Can't add duplicate vice persons.");

                if (change.New.PermanentVicePersons.GroupBy(x => x).Any(i => i.Count() > 1))
                    throw new PilotServerException("Can't add duplicate permanent vice persons.");

                if (change.New.VicePersons.Intersect(change.New.PermanentVicePersons).Any())
                    throw new PilotServerException("Vice person can't be permanent and non-permanent at the same time.");
            }

            if (change.New.Kind != OrgUnitKind.Group)
            {
                if (change.New.GroupPersons.Any())
                    throw new PilotServerException("GroupPersons can be changed only for groups");
            }

            // Old cannot be null here, because a creation with IsDeleted was already rejected by
            // the first check.
            if (change.New.IsDeleted)
            {
                // Keeping the same person or clearing it is allowed on a deleted unit; only a new
                // assignment is refused.
                if (change.Old.Person != change.New.Person && change.New.Person != -1)
                    throw new PilotServerException("Person can not be assigned to deleted org unit");
                if (change.New.VicePersons.Except(change.Old.VicePersons ?? new List<int>()).Any())
                    throw new PilotServerException("Vice person can not be assigned to deleted org unit");
                if (change.New.PermanentVicePersons.Except(change.Old.PermanentVicePersons ?? new List<int>()).Any())
                    throw new PilotServerException("Permanent vice person can not be assigned to deleted org unit");
                if (change.New.GroupPersons.Except(change.Old.GroupPersons ?? new List<int>()).Any())
                    throw new PilotServerException("Group person can not be assigned to deleted org unit");
            }

            // A person newly placed as main person must not already be the main person of another
            // position; being a vice elsewhere is allowed.
            if (change.New.Person != -1 && change.Old?.Person != change.New.Person)
            {
                var newMainUserPerson = orgStructureBuilder.GetPerson(change.New.Person);
                foreach (var positionId in newMainUserPerson.Positions.Where(x => x != change.New.Id))
                {
                    var position = orgStructureBuilder.GetOrgUnit(positionId);
                    if (position.Person == newMainUserPerson.Id)
                        throw new PilotServerException($"Person with ID = {newMainUserPerson.Id} is already assigned to another position");
                }
            }

            // Parent-kind rules apply only when a parent is set or changed: positions go under
            // non-root departments, departments under departments, groups under groups or the
            // root.
            if (change.New.ParentId != -1 && change.Old?.ParentId != change.New.ParentId)
            {
                var parent = orgStructureBuilder.GetOrgUnit(change.New.ParentId);

                switch (change.New.Kind)
                {
                    case OrgUnitKind.Position:
                        if (parent.Kind != OrgUnitKind.Department)
                            throw new PilotServerException("Only departments can have child positions");
                        if (parent.Id == 0)
                            throw new PilotServerException("Root positions are not allowed");
                        break;
                    case OrgUnitKind.Department:
                        if (parent.Kind != OrgUnitKind.Department)
                            throw new PilotServerException("Only departments can have child departments");
                        break;
                    case OrgUnitKind.Group:
                        if (parent.Id != 0 && parent.Kind != OrgUnitKind.Group)
                            throw new PilotServerException("Only groups or root can have child groups");
                        break;
                }
            }
        }

        /// <summary>
        /// A vice person is active only while the main person is absent, unknown or inactive; then
        /// the first vice person in list order who exists and is neither deleted nor inactive is
        /// chosen. Example: main person inactive and vice list [5, 8] with 5 deleted gives 8.
        /// </summary>
        private static bool TryGetActiveVicePersonId(INOrganisationUnit orgUnit, OrgStructureBuilder orgStructureBuilder, out int activeVicePersonId)
        {
            if (orgUnit.Person != -1 && orgStructureBuilder.TryGetPerson(orgUnit.Person, out var person) && !person.IsInactive)
            {
                activeVicePersonId = -1;
                return false;
            }

            foreach (var vicePersonId in orgUnit.VicePersons)
            {
                if (orgStructureBuilder.TryGetPerson(vicePersonId, out var vicePerson) && !vicePerson.IsDeleted && !vicePerson.IsInactive)
                {
                    activeVicePersonId = vicePersonId;
                    return true;
                }
            }

            activeVicePersonId = -1;
            return false;
        }

        /// <summary>
        /// Rebases each update on the unit currently held by the builder rather than the client's
        /// Old; a creation keeps a null Old and is applied onto nothing.
        /// </summary>
        private static List<DOrganisationUnitChangeData> MergeChangesToStoredOrgUnit(
            IReadOnlyList<DOrganisationUnitChangeData> changes,
            OrgStructureBuilder orgStructureBuilder)
        {
            var result = new List<DOrganisationUnitChangeData>();
            foreach (var change in changes)
            {
                var storedOrgUnit = change.Old != null ? orgStructureBuilder.GetOrgUnit(change.New.Id) : null;
                var mergedChange = new DOrganisationUnitChangeData(storedOrgUnit?.Dto, OrgUnitChangeApply.ApplyTo(storedOrgUnit, change));
                result.Add(mergedChange);
            }

            return result;
        }

        /// <summary>
        /// Decides whose positions must be recomputed: everyone on a new unit; for an update, the
        /// old and new main person when the person or IsBoss changes, both vice lists when the
        /// person or the vice order changes, people added to or removed from the permanent vice and
        /// group lists, and everyone in the old subtree when the unit moves.
        /// </summary>
        private static IEnumerable<int> GetAffectedPeople(DOrganisationUnitChangeData change, OrgStructureBuilder orgStructureBuilder)
        {
            var affectedPeople = new HashSet<int>();

            if (change.Old == null)
            {
                affectedPeople.UnionWith(GetAllOrgUnitPeople(change.New));
            }
            else
            {
                if (change.Old.Person != change.New.Person || change.Old.IsBoss != change.New.IsBoss)
                {
                    if (change.Old.Person != -1)
                        affectedPeople.Add(change.Old.Person);
                    if (change.New.Person != -1)
                        affectedPeople.Add(change.New.Person);
                }

                // SequenceEqual makes a reordering of vice persons count as a change, since list
                // order decides which vice becomes active.
                if (change.Old.Person != change.New.Person || !change.Old.VicePersons.SequenceEqual(change.New.VicePersons))
                {
                    affectedPeople.UnionWith(change.Old.VicePersons);
                    affectedPeople.UnionWith(change.New.VicePersons);
                }

                affectedPeople.UnionWith(change.New.PermanentVicePersons.Except(change.Old.PermanentVicePersons));
                affectedPeople.UnionWith(change.Old.PermanentVicePersons.Except(change.New.PermanentVicePersons));

                affectedPeople.UnionWith(change.New.GroupPersons.Except(change.Old.GroupPersons));
                affectedPeople.UnionWith(change.Old.GroupPersons.Except(change.New.GroupPersons));
                
                if (change.Old.ParentId != change.New.ParentId)
                {
                    var orgUnitPeople = GetAllOrgUnitSubtreePeople(change.Old, orgStructureBuilder);
                    affectedPeople.UnionWith(orgUnitPeople);
                }
            }

            return affectedPeople;
        }

        private static IEnumerable<int> GetAllOrgUnitPeople(INOrganisationUnit orgUnit)
        {
            if (orgUnit.Person != -1)
                yield return orgUnit.Person;
            foreach (var personId in orgUnit.VicePersons.Union(orgUnit.PermanentVicePersons).Union(orgUnit.GroupPersons))
            {
                yield return personId;
            }
        }

        /// <summary>
        /// Iterative walk over the subtree using builder data; the visited set keeps any id from
        /// being processed twice.
        /// </summary>
        private static IEnumerable<int> GetAllOrgUnitSubtreePeople(INOrganisationUnit orgUnit, OrgStructureBuilder orgStructureBuilder)
        {
            var result = new HashSet<int>();
            var visited = new HashSet<int>();
            var stack = new Stack<INOrganisationUnit>();
            stack.Push(orgUnit);

            while (stack.Any())
            {
                var current = stack.Pop();
                if (!visited.Add(current.Id))
                    continue;

                result.UnionWith(GetAllOrgUnitPeople(current));
                foreach (var childId in current.Children)
                {
                    stack.Push(orgStructureBuilder.GetOrgUnit(childId));
                }
            }

            return result;
        }

        /// <summary>
        /// Throws when any person in people already uses login. The comparison ignores case between
        /// live accounts but is exact when the login being checked is for a deleted person or the
        /// compared person is deleted. Example: a live 'Ann' blocks a new live 'ann', while a
        /// deleted 'Ann' blocks only 'Ann'.
        /// </summary>
        private static void EnsureLoginIsFree(IEnumerable<INPerson> people, string login, bool isDeleted)
        {
            var hasPerson = people.Any(p =>
                isDeleted || p.IsDeleted ? string.Equals(p.Login, login, StringComparison.Ordinal) : string.Equals(p.Login, login, StringComparison.OrdinalIgnoreCase));
            if (hasPerson)
                throw new PilotServerException($"Person with login '{login}' already exists");
        }

        /// <summary>
        /// Applies person changes to the builder. A creation restores a deleted person with exactly
        /// the same login, or else adds a person with the next free id and the current UTC creation
        /// time. An update checks the login when it changes or the person is undeleted, applies the
        /// change, and recomputes positions for the person and their vice chain when the inactive
        /// flag flips. Finally each deleted person is removed from every org unit through a
        /// synthesized org-unit changeset.
        /// </summary>
        private static void ChangePeopleCore(DPersonChangeset changeset, OrgStructureBuilder orgStructureBuilder)
        {
            // The next person id follows the largest existing id, as for org units.
            var nextPersonId = orgStructureBuilder.EnumeratePeople().Select(x => x.Id).DefaultIfEmpty(0).Max();

            foreach (var change in changeset.Changes)
            {
                if (change.Old == null)
                {
                    // Matching with == means a deleted person is reused only for an exact-case
                    // login match.
                    var existingDeletedPerson = orgStructureBuilder.EnumeratePeople().FirstOrDefault(x => x.Login == change.New.Login && x.IsDeleted);
                    if (existingDeletedPerson != null)
                    {
                        // The reused person is excluded from the login check so that its own login
                        // does not block the restore.
                        EnsureLoginIsFree(orgStructureBuilder.EnumeratePeople().Where(x => x.Id != existingDeletedPerson.Id), change.New.Login, false);
                        var restoredPerson = orgStructureBuilder.RequestPersonChanging(existingDeletedPerson.Id, GetPasswordHashIfChanged(change));
                        restoredPerson.IsDeleted = false;
                        restoredPerson.AssignFrom(change.New);
                    }
                    else
                    {
                        EnsureLoginIsFree(orgStructureBuilder.EnumeratePeople(), change.New.Login, false);

                        var person = PersonChangeApply.ApplyTo(null, change);
                        person.Id = ++nextPersonId;
                        person.CreatedUtc = DateTime.UtcNow;
                        orgStructureBuilder.AddPerson(person, GetPasswordHashIfChanged(change));
                    }
                }
                else
                {
                    if (change.Old.Login != change.New.Login || (change.Old.IsDeleted && !change.New.IsDeleted))
                        EnsureLoginIsFree(orgStructureBuilder.EnumeratePeople().Where(x => x.Id != change.New.Id), change.New.Login, change.New.IsDeleted);
                    var person = orgStructureBuilder.RequestPersonChanging(change.New.Id, GetPasswordHashIfChanged(change));
                    PersonChangeApply.ApplyTo(person, change).AssignTo(person);

                    if (change.Old.IsInactive != change.New.IsInactive)
                    {
                        var People = GetAffectedByInactivityChangePeople(person, orgStructureBuilder);
                        InvalidatePeople(People, orgStructureBuilder);
                    }
                }
            }

            // GetChangedPeople includes people changed earlier in this loop, so people deleted by
            // this changeset are found here.
            var deletedPeople = orgStructureBuilder.GetChangedPeople().Values
                .Select(x => x.Person)
                .Where(x => x.IsDeleted)
                .ToList();

            var deletedPersonIds = deletedPeople.Select(x => x.Id).AsHashSet();

            if (deletedPersonIds.Any())
            {
                var dOrgUnitChangeData = new List<DOrganisationUnitChangeData>();
                foreach (var orgUnit in orgStructureBuilder.EnumerateOrgUnits())
                {
                    var clone = orgUnit.Clone();
                    // Each unit is cloned and stripped of deleted people; only units that actually
                    // changed enter the synthesized changeset, which also recomputes the positions
                    // of the people involved.
                    if (DeletePeopleFromOrgUnit(clone, deletedPersonIds))
                    {
                        dOrgUnitChangeData.Add(new DOrganisationUnitChangeData(orgUnit.Dto, clone));
                    }
                }

                var changeForOrgUnits = new DOrganisationUnitChangeset(dOrgUnitChangeData.ToArray());
                ChangeOrganisationUnitsCore(changeForOrgUnits, orgStructureBuilder);
            }
        }

        /// <summary>
        /// Returns null when no new password was sent; otherwise the password is decrypted with
        /// DecryptAes and hashed with PasswordEx.CreateHash, and that hash is what the builder
        /// receives.
        /// </summary>
        private static string? GetPasswordHashIfChanged(DPersonChangeData change)
        {
            if (!change.IsPasswordChanged)
                return null;

            var decrypted = change.NewPasswordEncrypted.DecryptAes();
            return PasswordEx.CreateHash(decrypted);
        }

        /// <summary>
        /// Collects the person plus the vice persons who may stand in for them: in a unit where the
        /// person is main, all its vice persons; where the person is a vice, those listed after
        /// them. Example: vice list [4, 9, 12] with the person as 9 adds 12.
        /// </summary>
        private static HashSet<int> GetAffectedByInactivityChangePeople(INPerson person, OrgStructureBuilder orgStructureBuilder)
        {
            var People = new HashSet<int> { person.Id };
            foreach (var orgUnit in orgStructureBuilder.EnumerateOrgUnits())
            {
                var isFound = orgUnit.Person == person.Id;
                foreach (var personChain in orgUnit.VicePersons)
                {
                    if (isFound)
                        People.Add(personChain);

                    if (personChain == person.Id)
                        isFound = true;
                }
            }

            return People;
        }

        /// <summary>
        /// Clears the main person to -1 and removes deleted ids from the three person lists; the
        /// result tells whether anything changed.
        /// </summary>
        private static bool DeletePeopleFromOrgUnit(DOrganisationUnit orgUnit, HashSet<int> deletedPeopleIds)
        {
            var changed = false;
            if (orgUnit.Person != -1 && deletedPeopleIds.Contains(orgUnit.Person))
            {
                orgUnit.Person = -1;
                changed = true;
            }

            changed |= orgUnit.VicePersons.RemoveAll(deletedPeopleIds.Contains) > 0;
            changed |= orgUnit.PermanentVicePersons.RemoveAll(deletedPeopleIds.Contains) > 0;
            changed |= orgUnit.GroupPersons.RemoveAll(deletedPeopleIds.Contains) > 0;

            return changed;
        }

        /// <summary>
        /// Writes one changed person. When the data differs from old, it stamps
        /// nextPersonLastChange and writes with the new hash if given, with an empty hash for a new
        /// person without one, or as data only otherwise, and returns true. When the data is
        /// unchanged but a hash was supplied, only the password is updated and false is returned.
        /// </summary>
        private static async Task<bool> UpdatePersonAsync(IServerStorage writer, int personId, INPerson? old, DPerson? @new, string? hash, long nextPersonLastChange)
        {
            var personUpdated = @new is not null && !@new.Equals(old);
            if (personUpdated)
            {
                try
                {
                    @new.LastChange = nextPersonLastChange;
                    if (hash != null)
                    {
                        await writer.UpdatePersonAsync(@new, hash);
                    }
                    else
                    {
                        if (old == null)
                        {
                            await writer.UpdatePersonAsync(@new, string.Empty);
                        }
                        else
                        {
                            await writer.UpdatePersonDataAsync(@new);
                        }
                    }

                    return true;
                }
                catch
                {
                    // The log line names the person id and both logins before the exception is
                    // rethrown unchanged.
                    Logger.Error($"Exception on update person. personId - {personId}, personOldLogin - {old?.Login}, personNewLogin - {@new?.Login}");
                    throw;
                }
            }

            if (hash != null)
            {
                await writer.UpdatePersonPasswordAsync(personId, hash);
            }

            return false;
        }

        /// <summary>
        /// Chooses the directory source: a non-empty Sid is looked up first, and only when that
        /// yields no user is a non-empty UidDn used for an LDAP lookup by login. Lookup failures
        /// are logged and treated as no updater, so one failing account does not stop the sync.
        /// </summary>
        private static async Task<ISyncPersonUpdater?> GetPersonUpdaterAsync(IDomainInfoProvider domainInfoProvider, INPerson person)
        {
            try
            {
                if (!string.IsNullOrEmpty(person.Sid))
                {
                    var domainUser = domainInfoProvider.GetAdUser(person.Sid, null);
                    if (domainUser != null)
                        return new AdSyncPersonUpdater(domainUser);
                }

                if (!string.IsNullOrEmpty(person.UidDn))
                {
                    var ldapUser = await domainInfoProvider.GetLdapUserAsync(person.Login);
                    if (ldapUser != null)
                        return new LdapSyncPersonUpdater(ldapUser);
                }
            }
            catch (Exception exception)
            {
                LogManager.GetLogger(typeof(DatabaseLogic)).Error($"Unable to sync person {person.Login}", exception);
            }

            return null;
        }

        /// <summary>
        /// Copies directory values onto a person clone and reports whether any field changed.
        /// </summary>
        private interface ISyncPersonUpdater
        {
            bool Update(DPerson person);
        }

        /// <summary>
        /// Updates login, display and full name, email, phone and account state from the domain
        /// user. An Inactive account state also sets IsInactive, but this updater never clears that
        /// flag.
        /// </summary>
        private class AdSyncPersonUpdater : ISyncPersonUpdater
        {
            private readonly DomainUser _domainUser;

            public AdSyncPersonUpdater(DomainUser domainUser)
            {
                _domainUser = domainUser;
            }

            public bool Update(DPerson person)
            {
                var changed = false;

                if (StringDiffers(person.Login, _domainUser.AccountName))
                {
                    person.Login = _domainUser.AccountName;
                    changed = true;
                }

                if (StringDiffers(person.DisplayName, _domainUser.DisplayName))
                {
                    person.DisplayName = _domainUser.DisplayName;
                    changed = true;
                }

                if (StringDiffers(person.FullNameOverride, _domainUser.FullName))
                {
                    person.FullNameOverride = _domainUser.FullName;
                    changed = true;
                }

                if (StringDiffers(person.Email, _domainUser.Email))
                {
                    person.Email = _domainUser.Email;
                    changed = true;
                }

                if (StringDiffers(person.Phone, _domainUser.Phone))
                {
                    person.Phone = _domainUser.Phone;
                    changed = true;
                }

                if (person.AccountState != _domainUser.AccountState)
                {
                    person.AccountState = _domainUser.AccountState;
                    changed = true;
                }

                if (person.AccountState == AccountStates.Inactive && !person.IsInactive)
                {
                    person.IsInactive = true;
                    changed = true;
                }

                return changed;
            }
        }

        /// <summary>
        /// Counterpart for a user found over LDAP: the login is left as it is, UidDn is refreshed,
        /// and IsInactive is not touched.
        /// </summary>
        private class LdapSyncPersonUpdater : ISyncPersonUpdater
        {
            private readonly LdapUser _ldapUser;

            public LdapSyncPersonUpdater(LdapUser ldapUser)
            {
                _ldapUser = ldapUser;
            }

            public bool Update(DPerson person)
            {
                var changed = false;

                if (StringDiffers(person.DisplayName, _ldapUser.DisplayName))
                {
                    person.DisplayName = _ldapUser.DisplayName;
                    changed = true;
                }

                if (StringDiffers(person.FullNameOverride, _ldapUser.FullName))
                {
                    person.FullNameOverride = _ldapUser.FullName;
                    changed = true;
                }

                if (StringDiffers(person.Email, _ldapUser.Email))
                {
                    person.Email = _ldapUser.Email;
                    changed = true;
                }

                if (StringDiffers(person.Phone, _ldapUser.Phone))
                {
                    person.Phone = _ldapUser.Phone;
                    changed = true;
                }

                if (person.AccountState != _ldapUser.AccountState)
                {
                    person.AccountState = _ldapUser.AccountState;
                    changed = true;
                }

                if (StringDiffers(person.UidDn, _ldapUser.UidDn))
                {
                    person.UidDn = _ldapUser.UidDn;
                    changed = true;
                }

                return changed;
            }
        }

        /// <summary>
        /// Null and empty count as the same value, so an empty directory field does not overwrite a
        /// null one; otherwise the comparison is ordinal and case-sensitive.
        /// </summary>
        private static bool StringDiffers(string? a, string? b)
        {
            var aEmpty = string.IsNullOrEmpty(a);
            var bEmpty = string.IsNullOrEmpty(b);
            if (aEmpty && bEmpty)
                return false;
            if (aEmpty || bEmpty)
                return true;

            return a != b;
        }

        /// <summary>
        /// Loads common and personal settings for the keys SettingsHelper derives from person.
        /// Without settingKey everything is returned; otherwise a new DSettings holds only entries
        /// whose key equals settingKey exactly, grouped under the same user keys.
        /// </summary>
        public async Task<DSettings> GetPersonalSettingsAsync(INPerson person, string? settingKey = null)
        {
            var reader = _database.ServerStoragePool.Reader;
            var keys = SettingsHelper.GetPersonalSettingKeys(person);
            var settings = await SettingsHelper.GetSettingsAsync(keys, reader.GetSettingsAsync);
            if (string.IsNullOrEmpty(settingKey))
                return settings;

            var filteredPersonalSettings = new DSettings();
            foreach (var commonSettingsValue in settings.CommonSettings)
            {
                foreach ((var key, var value) in commonSettingsValue.Value.Values
                    .Where(settingsValue => settingsValue.Key.Equals(settingKey)))
                {
                    CopyValue(filteredPersonalSettings.CommonSettings, commonSettingsValue.Key, key, value);
                }
            }

            foreach (var commonSettingsValue in settings.PersonalSettings)
            {
                foreach ((var key, var value) in commonSettingsValue.Value.Values
                    .Where(settingsValue => settingsValue.Key.Equals(settingKey)))
                {
                    CopyValue(filteredPersonalSettings.PersonalSettings, commonSettingsValue.Key, key, value);
                }
            }

            return filteredPersonalSettings;
        }

        /// <summary>
        /// Creates the per-user collection on first use, then sets or overwrites the value for key.
        /// </summary>
        private void CopyValue(Dictionary<int, DSettingsCollection> dictionary, int userKey, string key, string value)
        {
            if (!dictionary.TryGetValue(userKey, out var personSettings))
            {
                personSettings = new DSettingsCollection();
                dictionary[userKey] = personSettings;
            }

            personSettings.Values[key] = value;
        }

        /// <summary>
        /// Admin-only: returns settings for every user key the reader lists as holding common
        /// settings.
        /// </summary>
        public async Task<DSettings> GetCommonSettingsAsync(INPerson person)
        {
            if (!person.IsAdmin)
                throw new PilotServerAccessDeniedException("Administrator rights are required to get common settings");

            var reader = _database.ServerStoragePool.Reader;
            var keys = await reader.GetCommonSettingsUserKeysAsync();
            return await SettingsHelper.GetSettingsAsync(keys, reader.GetSettingsAsync);
        }

        /// <summary>
        /// Writes one setting value. At least one target, org unit or person, must be set.
        /// Non-admins may change only their own personal settings, so any org-unit target or
        /// another person's id is refused. Inside the writer the stored collection is copied, the
        /// key is set or replaced, and the whole collection is written back.
        /// </summary>
        public async Task ChangeSettingsAsync(INPerson person, DSettingsChange change)
        {
            PersistedInputValidator.Validate(change);
            if (change.OrgUnitId == -1 && change.PersonId == -1)
                throw new PilotServerException("Setting target is not defined");

            if (!person.IsAdmin)
            {
                if (change.OrgUnitId != -1 || (change.PersonId != -1 && person.Id != change.PersonId))
                    throw new PilotServerAccessDeniedException("Administrator rights are required to change common settings");
            }

            var userKey = SettingsHelper.GetUserKey(change);
            await _database.ServerStoragePool.UseWriterAsync(async writer =>
            {
                var settings = await writer.GetSettingsAsync(userKey) ?? new DSettingsCollection();
                
                // The size limit is checked only for a new key, so overwriting an existing key
                // still works on a collection already at MaxCollectionCount.
                if (!settings.Values.ContainsKey(change.Key))
                    PersistedInputValidator.Count(settings.Values.Count + 1, PersistedInputValidator.MaxCollectionCount, "Settings.Count");
                
                // A fresh collection is filled with the stored entries, so this code does not
                // change the collection it read.
                var updated = new DSettingsCollection();
                foreach (var entry in settings.Values)
                {
                    updated.Values.Add(entry.Key, entry.Value);
                }

                updated.Values[change.Key] = change.Value;

                await writer.UpdateSettingsAsync(userKey, updated);
            });
        }
    }
}
