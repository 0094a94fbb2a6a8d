/*
 * Implements the server's data operations over one shared database object: login, counters, change
 * rules, file archives, metadata, notifications, object changes, org structure, people sync and
 * settings. Most writes go through the storage pool's UseWriterAsync callback, and reads go
 * through its Reader or the caching layer. An object change runs this path: merge with stored
 * objects, add dependent changes, validate, run automation, write, update the cache and search
 * index, write the journal, then notify post-commit listeners. Org-unit and people changes lock
 * both tables, edit an in-memory OrgStructureBuilder, and recompute the derived position data of
 * every affected person. Only after that are the results written and the metadata storage
 * notified.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Welletec.Pilot.ActionsLogger;
using Welletec.Pilot.Automation;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.ActionsLogger;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Automation;
using Welletec.Pilot.Server.Change;
using Welletec.Pilot.Server.Change.SpecificHandlers;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Di;
using Welletec.Pilot.Server.Journal.DAL;
using Welletec.Pilot.Server.Search;
using Welletec.Pilot.Server.Security;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Has no state of its own beyond the injected database and configuration. Every method reads
    /// and writes through _database, so calls on one instance share the caches and storage pool
    /// held there.
    /// </summary>
    public class DatabaseLogic : IDatabaseLogic
    {
        /// <summary>
        /// Parent id that the org-unit code treats as "no parent": moves from or to it skip the
        /// children-list edits and the parent-kind checks.
        /// </summary>
        private const int NoParentOrgUnitId = -1;
        /// <summary>
        /// Value of OrgUnitId or PersonId in a settings change meaning that target is not set. If
        /// both are this value, the change is rejected.
        /// </summary>
        private const int UndefinedSettingsTargetId = -1;
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof (DatabaseLogic));
        /// <summary>
        /// Checks the caller's endpoint address against the person's AllowedIp setting after the
        /// credentials have passed.
        /// </summary>
        private readonly IpRangeParser _ipRangeParser = new();
        /// <summary>
        /// Protected so derived classes reach the same storage pool, caches, metadata storage and
        /// security services.
        /// </summary>
        protected readonly IDatabase _database;
        /// <summary>
        /// Supplies the CheckChangeCreator flag passed to ChangeValidator and the flag that
        /// switches off user action logging in the journal.
        /// </summary>
        private readonly IDatabaseLogicConfiguration _databaseLogicConfiguration;

        public DatabaseLogic(IDatabase database, IDatabaseLogicConfiguration databaseLogicConfiguration)
        {
            _database = database;
            _databaseLogicConfiguration = databaseLogicConfiguration;
        }

        /// <summary>
        /// Checks run in a fixed order: the login must map to exactly one non-deleted person, that
        /// person must hold a position, the credentials must pass, and the endpoint must fit the
        /// allowed IP range. Unknown and deleted logins give the same "user name or password is
        /// incorrect" message as a wrong password, so a caller cannot tell them apart.
        /// </summary>
        public async Task<INPerson> AuthAsync(string login, string password, ILdapAuth ldapAuth, IWindowsAuth winAuth, ISecurityContext securityContext, IPEndPoint endpoint, AuthenticationMode availableAuthenticationMode)
        {
            // TryGetValue leaves people null when the login is absent, and that case is handled
            // just below.
            _database.PeopleByLogin.TryGetValue(login, out var people);
            if (people == null)
            {
                throw new InvalidCredentialsException("The user name or password is incorrect");
            }

            // Deleted people stay in the map under their login, so they are filtered out here
            // before the uniqueness check. One live and one deleted person with the same login
            // still pass.
            var existingPeople = people.Where(p => !p.IsDeleted).ToList();

            // Two live people sharing a login cannot be told apart, so the login fails with an
            // inner access-denied exception rather than picking one.
            if (existingPeople.Count > 1)
            {
                throw new AmbiguousLoginException("Could not find unique user",
                    new PilotSecurityAccessDeniedException("The user name or password is incorrect"));
            }

            var person = existingPeople.FirstOrDefault();
            if (person is null)
            {
                throw new InvalidCredentialsException("The user name or password is incorrect");
            }

            // A person with no position is rejected even with a correct password. This check runs
            // before the password is checked.
            if (person.Positions.Count == 0)
            {
                throw new PilotServerException("Person must hold the position");
            }

            // The validator reads stored password hashes through the pool's shared reader.
            // AuthMethods throws on failure, so control reaches the IP check only after
            // authentication succeeded.
            var passwordValidator = new PersonPasswordValidator(_database.ServerStoragePool.Reader);
            await AuthMethods.AuthAsync(person, password, securityContext, ldapAuth, winAuth, passwordValidator, availableAuthenticationMode);

            // The IP check comes after authentication, so a wrong password from an allowed address
            // and a right password from a disallowed address raise different exceptions.
            if (!_ipRangeParser.ValidateIpAddress(endpoint.Address, person.AllowedIp))
            {
                throw new ClientAddressNotAllowedException("User endpoint is out of allowed IP range");
            }

            return person;
        }

        /// <summary>
        /// Returns every stored counter straight from the reader, with no caching.
        /// </summary>
        public async Task<IEnumerable<DCounter>> GetCountersAsync()
        {
            return await _database.ServerStoragePool.Reader.GetCountersAsync();
        }

        /// <summary>
        /// Validates the counter before opening a writer, so invalid input never takes the writer.
        /// </summary>
        public async Task UpdateCounterAsync(DCounter counter)
        {
            PersistedInputValidator.Validate(counter);
            await _database.ServerStoragePool.UseWriterAsync(async writer =>
            {
                var counterProvider = new CounterProvider(writer);
                await counterProvider.UpdateCounterAsync(counter);
            });
        }

        /// <summary>
        /// Deletes by name inside a writer scope. Whether an unknown name is an error is left to
        /// CounterProvider.
        /// </summary>
        public async Task DeleteCounterAsync(string counterName)
        {
            await _database.ServerStoragePool.UseWriterAsync(async writer =>
            {
                var counterProvider = new CounterProvider(writer);
                await counterProvider.DeleteCounterAsync(counterName);
            });
        }

        #region Rules manipulations

        /// <summary>
        /// All rules are added inside one UseWriterAsync callback, in array order. An exception
        /// from AddRuleAsync ends the loop and propagates out.
        /// </summary>
        public async Task CreateRulesAsync(DRule[] rules)
        {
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
        /// Splits one overall limit across the rules in order. Each rule is asked for at most the
        /// remaining count. For example, with totalLimit 10, rule A returning 4 leaves 6, and rule
        /// B returning 6 leaves 0, so rule C is never queried. Rules that return nothing are left
        /// out of the result, and a totalLimit of zero or less returns an empty list.
        /// </summary>
        public async Task<List<ValueTuple<Guid, DChangesetData[]>>> GetChangesetsByRulesAsync(Guid[] rules, int totalLimit)
        {
            var resultList = new List<ValueTuple<Guid, DChangesetData[]>>();
            int remainingNeeded = totalLimit;

            foreach (var rule in rules)
            {
                // Checked before each query so no request is made once the budget is used up.
                if (remainingNeeded <= 0)
                    break;

                var fetched = await _database.ServerStoragePool.Reader.GetChangesetsByRuleAsync(rule, remainingNeeded);

                if (fetched.Any())
                {
                    resultList.Add((rule, fetched.ToArray()));
                }

                // Subtracts what the reader actually returned, so a rule that returns fewer than
                // asked leaves the unused budget for later rules.
                remainingNeeded -= fetched.Count;
            }

            return resultList;
        }

        /// <summary>
        /// Same as the limited overload but fetches every changeset per rule. Rules with no
        /// changesets are still omitted from the list.
        /// </summary>
        public async Task<List<ValueTuple<Guid, DChangesetData[]>>> GetChangesetsByRulesAsync(Guid[] rules)
        {
            var resultList = new List<ValueTuple<Guid, DChangesetData[]>>();

            foreach (var rule in rules)
            {
                var fetched = await _database.ServerStoragePool.Reader.GetChangesetsByRuleAsync(rule);

                if (fetched.Any())
                {
                    resultList.Add((rule, fetched.ToArray()));
                }
            }

            return resultList;
        }

        /// <summary>
        /// Accepting a change means deleting its stored changeset data for that rule, so it no
        /// longer appears in GetChangesetsByRulesAsync.
        /// </summary>
        public async Task AcceptChangeAsync(Guid changeId, Guid ruleId)
        {
            await _database.ServerStoragePool.UseWriterAsync(async writer =>
            {
                await writer.DeleteChangesetDataAsync(changeId, ruleId);
            });
        }

        /// <summary>
        /// The date is converted to UTC before storage. The read methods below convert it back to
        /// local time, so callers always see local time.
        /// </summary>
        public async Task UpdateFileArchiveRecordAsync(Guid id, string newName, DateTime date, bool isWritable)
        {
            await _database.ServerStoragePool.UseWriterAsync(async writer =>
            {
                await writer.UpdateFileArchiveRecordAsync(id, newName, date.ToUniversalTime(), isWritable);
            });
        }

        /// <summary>
        /// Maps stored archive records to DTOs, converting the stored date to local time.
        /// </summary>
        public async Task<List<DFileArchiveRecordData>> GetFileArchivesInfoAsync()
        {
            return (await _database.ServerStoragePool.Reader.GetFileArchivesAsync()).Select(record =>
                new DFileArchiveRecordData
                {
                    Id = record.Id,
                    Name = record.Name,
                    CreationDate = record.Date.ToLocalTime(),
                    IsWritable = record.IsWritable,
                }).ToList();
        }

        /// <summary>
        /// Makes one CountFilesArchiveEntriesAsync call per archive, one after another, keyed by
        /// archive id. With no archives the result is an empty dictionary.
        /// </summary>
        public async Task<Dictionary<Guid, long>> FileArchiveCapacityAsync()
        {
            var fileArchives = await GetFileArchivesInfoAsync();
            var results = new Dictionary<Guid, long>();
            foreach (var fa in fileArchives)
            {
                var capacity = await _database.ServerStoragePool.Reader.CountFilesArchiveEntriesAsync(fa.Id);
                results[fa.Id] = capacity;
            }
            
            return results;
        }

        /// <summary>
        /// Static so it can be used with any reader, including one not owned by a running database.
        /// ToList loads the records before the lazy Select, so the projection later runs over
        /// in-memory data only.
        /// </summary>
        public static async Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(
            IServerStorageReader reader)
        {
            return (await reader.GetFileArchivesAsync()).ToList().Select(record =>
                new DFileArchiveRecordData
                {
                    Id = record.Id,
                    Name = record.Name,
                    CreationDate = record.Date.ToLocalTime(),
                    IsWritable = record.IsWritable,
                });
        }

        /// <summary>
        /// Opens a temporary reader on a database file path, together with its journal database
        /// found from that path. The using declaration disposes both after the awaited call
        /// returns. The records have been materialized by then, so enumerating the result
        /// afterwards does not touch the disposed reader.
        /// </summary>
        public static async Task<IEnumerable<DFileArchiveRecordData>> GetFileArchivesInfoAsync(
            string databaseFullPath)
        {
            using var storageReader = new ServerStorageReader(databaseFullPath,
                new JournalStorageReader(DatabaseSettings.GetJournalDatabaseFilename(databaseFullPath), true));
            return await GetFileArchivesInfoAsync(storageReader);
        }

        #endregion
        #region Metadata manipulations
        /// <summary>
        /// Validates the incoming metadata, then inside one writer call loads the stored metadata,
        /// checks the new one against it, sets the version to the old version plus one, logs the
        /// admin action to the journal and saves. For example, stored version 41 becomes 42 and 42
        /// is returned. The in-memory metadata storage is notified only after the writer call has
        /// finished.
        /// </summary>
        public async Task<long> UpdateMetadataAsync(string adminLogin, string adminIpAddress, DMetadata metadata, IAdminActionLogger adminActionLogger)
        {
            PersistedInputValidator.Validate(metadata);
            var resultMetadata =
                await _database.ServerStoragePool.UseWriterAsync(async (writer, journal) =>
                {
                    var oldMetadata = await writer.LoadMetadataAsync();

                    MetadataValidator.Check(metadata, oldMetadata);

                    // The version is always taken from the stored metadata, never from the caller,
                    // so a client cannot choose or reuse a version number.
                    metadata.Version = oldMetadata.Version + 1;

                    // Logged with the same journal handle as the write, inside the same writer
                    // callback.
                    await adminActionLogger.LogMetadataChangeAsync(adminIpAddress, adminLogin, DateTime.UtcNow,
                        journal);
                    await writer.UpdateMetadataAsync(metadata);
                    return metadata;
                });

            // Runs after UseWriterAsync returns. If the callback throws, listeners of the metadata
            // storage never see the new metadata.
            _database.MetadataStorage.OnMetadataChanged(resultMetadata);
            return resultMetadata.Version;
        }

        #endregion
        #region Info manipulations
        public async Task<DDatabaseInfo> GetDatabaseInfoAsync()
        {
            return await _database.GetDatabaseInfoAsync();
        }

        #endregion

        #region Notifications manipulations
        /// <summary>
        /// Validates before taking the writer, then stores one notification for the given person
        /// id.
        /// </summary>
        public async Task SaveNotificationAsync(int personId, DNotificationChangeset notification)
        {
            PersistedInputValidator.Validate(notification);
            await _database.ServerStoragePool.UseWriterAsync(async writer =>
            {
                await writer.InsertNotificationAsync(personId, notification);
            });
        }

        /// <summary>
        /// Removes all stored notifications of the person in one call.
        /// </summary>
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

        #endregion

        #region Change manipulations

        /// <summary>
        /// Wraps an object change so that validation and commit failures come back as a
        /// DatabaseAnswer carrying the exception, not as a thrown exception. Only a null changeset
        /// throws. On success each post-commit listener receives the committed changes. On failure
        /// the commit-canceled listeners receive the changeset identity.
        /// </summary>
        public async Task<DatabaseAnswer<DatabaseChangeResult>> ChangeAsync(DChangesetData changesetData, INPerson person, string address)
        {
            if (changesetData is null) throw new ArgumentNullException(nameof(changesetData));
            try
            {
                // Validation errors are reported before any listener is resolved or any data is
                // read.
                PersistedInputValidator.Changeset(changesetData);
            }
            catch (Exception ex)
            {
                return new DatabaseAnswer<DatabaseChangeResult>(ex, changesetData.Identity);
            }

            // Post-commit listeners come from three sources: server extensions that implement the
            // listener interface directly, server extensions registered as commit activities, and
            // automation activities of the listener type. All three are merged into one list.
            var postCommitListeners = _database.ServerExtensionManager.Resolve<IPostCommitListener>().ToList();
            var postCommitListenersActivities =
                _database.ServerExtensionManager.Resolve<IServerCommitActivity>().ToList();
            var serverCommitActivityRegistryService =
                _database.AutomationServiceProvider.GetService<IActivityRegistryService>();
            var automationPostCommitListeners =
                serverCommitActivityRegistryService.GetActivitiesOfType<IPostCommitListener>();
            // Extensions come first, then commit activities, then automation activities, and
            // listeners are called in that order.
            var allListeners = new List<IPostCommitListener>(postCommitListeners);
            allListeners.AddRange(postCommitListenersActivities);
            allListeners.AddRange(automationPostCommitListeners);
            try
            {
                int iteration = 0;
                var result = new DatabaseAnswer<DatabaseChangeResult>(
                    await ChangeWithJournallingAsync(changesetData, person, address, iteration), changesetData.Identity);
                // Rebuilds the changeset from the committed result. It uses the result's identity
                // and the DTOs of the changes actually applied, which include dependent and
                // automation changes, so listeners see more than the client sent.
                var changeSet = new DChangesetData(result.Identity, changesetData.Created, changesetData.CreatorId,
                    changesetData.Reason, result.Result.Changes.Select(x => x.Dto).ToList(), changesetData.Source,
                    changesetData.ExtensionId);
                // This backend has a real file storage handler over the file archive, unlike the
                // one used during the write, so listeners may work with file bodies.
                var databaseBackend = new DatabaseBackend(_database, person, new FileStorageHandler(_database.FileArchive));
                foreach (var postCommitListener in allListeners)
                {
                    // One listener's failure is logged and does not stop the others or change the
                    // successful answer.
                    try
                    {
                        postCommitListener.PostCommitAsync(
                            new ChangesetDataContext(changeSet),
                            databaseBackend);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Failed to process post commit for {postCommitListener}", ex);
                    }

                }


                return result;
            }
            catch (Exception ex)
            {
                // Only commit activities and automation activities are told about the cancel.
                // Plain IPostCommitListener extensions are not.
                var commitCanceledCoreVersionListener = serverCommitActivityRegistryService.GetActivitiesOfType<ICommitCanceledListener>();
                // The list of commit activities resolved before the attempt is reused here as
                // commit-canceled listeners.
                var allCommitCanceledListeners = new List<ICommitCanceledListener>(postCommitListenersActivities);
                allCommitCanceledListeners.AddRange(commitCanceledCoreVersionListener);
                foreach (var commitCanceledListener in allCommitCanceledListeners)
                {
                    commitCanceledListener.CommitCanceledAsync(changesetData.Identity);
                }
                
                return new DatabaseAnswer<DatabaseChangeResult>(ex, changesetData.Identity);
            }
        }

        /// <summary>
        /// Runs one attempt of the change and journals its outcome. A concurrent-change conflict is
        /// not journaled: the whole attempt is retried after a growing delay. The delay is 100 ms
        /// times 2 to the power (attempt minus 1), with the exponent capped at 7 and the delay
        /// capped at 10000 ms. Attempts 1 to 3 wait 100, 200 and 400 ms, and attempt 8 or later
        /// waits 10000 ms. Each retry takes its own start timestamp.
        /// </summary>
        private async Task<DatabaseChangeResult> ChangeWithJournallingAsync(DChangesetData changesetData, INPerson person, string address, int iteration)
        {
            var timestampBefore = DateTime.Now;
            try
            {
                var result = await ChangeCoreAsync(changesetData, person);
                // A null result from the core skips journaling and goes back to the caller
                // unchanged.
                if (result == null)
                    return null;
                await JournalChangesAsync(changesetData, result.Changes, result.SnapshotsDeletionResults, null, person, address, timestampBefore);
                return result;
            }
            catch (ConcurrentObjectChangeException)
            {
                iteration++;
                Logger.Debug($"Concurrent change for {changesetData.Identity} by {person.Login}. Attempt: {iteration}");
                const int maxExponent = 7;
                int exponent = Math.Min(iteration - 1, maxExponent);
                long delayMs = 100L * (1L << exponent);
                if (delayMs > 10000) delayMs = 10000;
                await Task.Delay((int)delayMs);
                return await ChangeWithJournallingAsync(changesetData, person, address, iteration);
            }
            catch (Exception ex)
            {
                // Other failures are journaled with the client's original changes and the
                // exception, with no snapshot deletions, and then rethrown to ChangeAsync.
                await JournalChangesAsync(changesetData, changesetData.Changes,
                    Array.Empty<SnapshotsDeletionResult>(), ex, person, address, timestampBefore);
                throw;
            }
        }

        /// <summary>
        /// Turns client changes into the final set of stored changes and commits them. A changeset
        /// identity already stored is treated as a repeat and returns the existing changeset with
        /// no changes. Otherwise the order is: merge onto stored objects, drop no-op changes, add
        /// dependent changes, check integrity and access, apply automation, check integrity again,
        /// and write. After the write the cache and the search index are brought up to the new
        /// changeset.
        /// </summary>
        private async Task<DatabaseChangeResult> ChangeCoreAsync(DChangesetData changes, INPerson person)
        {
            // An empty change list is rejected before any storage access.
            if (changes.Changes.Count == 0) throw new ArgumentException("changes.Count");
            var existed = await _database.ServerStoragePool.Reader.FindChangesetByIdentityAsync(changes.Identity);
            if (existed != null)
            {
                return new DatabaseChangeResult(existed, Array.Empty<INChange>(), Array.Empty<DChange>(),
                    Array.Empty<Guid>(), null);
            }

            // Brings the cache up to the latest stored changeset and returns it. The object loader
            // below is tied to that changeset.
            var lastChange = await _database.CachingLayer.InvalidateToLastChangesetAsync();

            var internalLoader = new ObjectLoader(async id => await _database.CachingLayer.GetObjectAsync(id));
            var objectLoader = new ConcurrentObjectLoader(internalLoader, lastChange);
            
            var mergedChanges = await MergeChangeWithStoredObjectAsync(objectLoader, changes);
            // Drops changes whose merged old and new objects compare equal, so later steps never
            // see no-op changes.
            mergedChanges = mergedChanges.Where(c => !Comparer.AreEqual(c.Old, c.New)).ToList();

            // The metadata is passed as a lambda, so the detector reads the current value of
            // _database.Metadata each time it uses it.
            var serverChangesDetector = new ServerChangesDetector(objectLoader, () => _database.Metadata, _database.ObjectSecurity);
            var withDependentChanges = await serverChangesDetector.GetDependentChangesAsync(mergedChanges, person);
            
            var validator = new ChangeValidator(_database.ObjectSecurity, objectLoader, _database.MetadataStorage, _databaseLogicConfiguration.CheckChangeCreator);
            // Integrity is checked on the client's merged changes only. Access is checked on the
            // set that includes dependent changes, so the person needs rights on every object the
            // change touches.
            await validator.ValidateIntegrityAsync(mergedChanges, person, changes.Identity, changes.ExtensionId);
            await validator.ValidateAccessAsync(withDependentChanges, person, changes.Identity,
                _database.OrganisationUnits, changes.ExtensionId);

            var serverAutomationCalculator = new AutomationChangeDetector();
            var automationResult = await serverAutomationCalculator.GetAutomationChangesAsync(changes.Identity,
                withDependentChanges, _database, person, lastChange);
            // If automation did nothing, the dependent-change set is written as is. Otherwise the
            // automation result replaces it and is checked for integrity again before writing.
            var resultChanges = !automationResult.AnyAutomationDone
                ? withDependentChanges
                : automationResult.Changes;
            
            await validator.ValidateIntegrityAsync(resultChanges, person, changes.Identity, changes.ExtensionId);
            var changeInfo = new DatabaseChangeInfo();

            // The backend inside the writer has a file storage handler that does not support file
            // access. Its modifier backend is given the final changes so the numerator handler can
            // see them.
            var commitResult = await _database.ServerStoragePool.UseWriterAsync(async (writer, _) =>
            {
                var backend = new DatabaseBackend(_database, person, UnsupportedFileStorageHandler.Instanse);
                var modifierBackend = new ModifierBackend(backend);
                modifierBackend.Register(new ProvideChanges(resultChanges));
                return await WriteChangesAsync(writer, changeInfo, changes, resultChanges, person, modifierBackend);
            });

            // A null commit result ends the method before the cache and index are updated.
            if (commitResult == null) return null;
            
            await _database.CachingLayer.AddChangesetToCacheAsync(commitResult.Changeset, changeInfo.ChangedObjects);
            await _database.ServerSearchIndexUpdater.UpdateUpToChangesetAsync(commitResult.Changeset.Id);
            return new DatabaseChangeResult(commitResult.Changeset, resultChanges, mergedChanges,
                changeInfo.FileBodiesToDelete, commitResult.SnapshotsDeletionResults);
        }

        /// <summary>
        /// Collects what the write step produces: the file bodies to delete and the final change
        /// per object id. Because it is a SortedDictionary, ChangedObjectsIds come out in ascending
        /// Guid order, and a second entry for the same id replaces the first.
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
            /// Called once the changeset id is known, to stamp every new object version with it.
            /// </summary>
            public void SetLastChangesetId(long changesetId)
            {
                foreach (var change in _changedObjects.Values)
                {
                    change.New.LastChange = changesetId;
                }
            }

            /// <summary>
            /// Sets ModifiedBy and ModifiedDate only when attributes or files differ between old
            /// and new. Changes to state, access or other parts keep the previous modification
            /// stamp.
            /// </summary>
            internal void AddChangedObject(DObject old, DObject @new, Guid historyItemId, int modifiedBy, DateTime modifiedDate)
            {
                var change = new DChange(old, @new, historyItemId);
                if (IsModified(change))
                {
                    change.New.ModifiedBy = modifiedBy;
                    change.New.ModifiedDate = modifiedDate;
                }
                _changedObjects[@new.Id] = change;
            }

            /// <summary>
            /// Uses the flags returned by Comparer.Compare. Only the Attributes and Files flags
            /// count as a modification.
            /// </summary>
            private static bool IsModified(DChange change)
            {
                var comparison = Comparer.Compare(change.Old, change.New);
                return comparison.HasFlag(ComparisonChanges.Attributes) || comparison.HasFlag(ComparisonChanges.Files);
            }
        }

        /// <summary>
        /// Writes one changeset in a fixed order. Specific handlers run first so their edits are in
        /// place before anything is compared. Then permanent deletions are turned into tombstones
        /// and the other changes are recorded. Then snapshot limits and duplicate-date checks run
        /// per object, the objects are written, file links are reconciled, deleted file bodies are
        /// removed, and finally the changeset row is written and its id stamped on the objects.
        /// Subscriptions and the metadata storage's last changeset are updated last.
        /// </summary>
        private async Task<ChangeResult> WriteChangesAsync(IServerStorage writer, DatabaseChangeInfo changeInfo,
            DChangesetData changesetData, IReadOnlyCollection<DChange> changes, INPerson person, IModifierBackend backend)
        {
            // One UTC timestamp is shared by every object modified in this changeset.
            var modifiedDate = DateTime.UtcNow;
            var snapshotsDeletionResults = new List<SnapshotsDeletionResult>();

            // Handlers run in list order for each change: numerator, lock, then history item. The
            // history handler works out the change by position using security, org units and
            // metadata.
            var specificChangeHandler = new SpecificChangeHandlerAggregator(new ISpecificChangeHandler[]
            {
                new NumeratorChangeHandler(writer, backend),
                new LockChangeHandler(),
                new HistoryItemChangeHandler(writer,
                    new ChangeByPositionCalculator(_database.ObjectSecurity, _database.OrganisationUnits, _database.MetadataStorage),
                    person)
            });

            // Handlers may change change.New in place, so every change is handled before any is
            // recorded in changeInfo.
            foreach (var change in changes)
            {
                await specificChangeHandler.HandleAsync(change.New, change, _database.MetadataStorage, changesetData);
            }

            foreach (var change in changes)
            {
                // A permanent deletion writes a tombstone instead of the client's new object and
                // removes the object's history items.
                if (change.IsObjectPermanentlyDeleted())
                {
                    DeletePermanently(change.Old, changeInfo, person, modifiedDate);
                    await writer.DeleteHistoryItemsByObjectIdAsync(change.Old.Id);
                }
                else
                {
                    changeInfo.AddChangedObject(change.Old, change.New, change.HistoryItemId, person.Id, modifiedDate);
                }
            }

            // Each object is saved with its previous LastChange, or 0 for a newly created object.
            var savingItems = new List<(DChange, long)>(changeInfo.ChangedObjects.Count);
            foreach(var change in changeInfo.ChangedObjects)
            {
                // Checked per final object version, after handlers and deletions have shaped it.
                // One duplicate snapshot date fails the whole changeset.
                ValidateDateTime(change.New, changesetData.Identity);
                // May mark old snapshot files as deleted and remove their bodies before the object
                // itself is written.
                var snapshotResult = await LimitSnapshotsAsync(change.New, writer);
                if (snapshotResult != null)
                    snapshotsDeletionResults.Add(snapshotResult);

                savingItems.Add((change, change.Old?.LastChange ?? 0));
            }

            await writer.UpdateObjectsAsync(savingItems);
            // File links are reconciled for all changes, including dependent and automation
            // changes.
            await FilesRelatedChanges2MediatorAsync(writer, changesetData.Identity, changes);
            // Removes the file bodies collected from permanently deleted objects.
            await RemoveFilesAndMediatorReferencesAsync(changeInfo.FileBodiesToDelete, writer);
            var changeset = new DChangeset(changesetData.Identity, changeInfo.ChangedObjectsIds.ToArray());
            // The changeset lists the ids of the changed objects, and the writer returns the id
            // assigned to it.
            var changesetId = await writer.UpdateChangesetAsync(changeset, savingItems);
            // After this call every new object version carries the id of the changeset that wrote
            // it.
            changeInfo.SetLastChangesetId(changesetId);
            foreach (var change in changes)
            {
                await UpdateSubscriptionsAsync(change, writer);
            }

            _database.MetadataStorage.OnLastChangesetChanged(changeset);
            return new ChangeResult(changeset, snapshotsDeletionResults);
        }

        /// <summary>
        /// Links uploaded files to their objects through the mediator table and removes files that
        /// the changes drop. Each changed file must be referenced by some new object version, or
        /// the changeset fails. A file new in this changeset and not yet in the archive has its
        /// body stored first. A file with no mediator record is linked to its object and archive. A
        /// record pointing to another object or another archive is an error.
        /// </summary>
        private async Task FilesRelatedChanges2MediatorAsync(IServerStorage writer, Guid changesetIdentity, IReadOnlyCollection<INChange> changes)
        {
            var changedFilesCollection = changes.SelectMany(x => x.GetChangedFiles());
            var newFileIds = changes.SelectMany(x => x.GetNewFileIds()).AsHashSet();
            foreach (var changedFile in changedFilesCollection)
            {
                // The first new object whose files include this id becomes the owner. If several
                // objects in the changeset reference it, the earliest in the change order wins.
                var relatedObject = changes.Select(x => x.New)
                    .FirstOrDefault(x => x.GetFilesIds().Any(id => id == changedFile.Id));

                if (relatedObject is null)
                    throw new ChangeObjectException(
                        $"File {changedFile.Id} is uploaded but not used in any object",
                        changes.First().New.Id, changesetIdentity);

                // ExistsAsync also returns the archive that holds the file, and that archive is
                // used for the link when no new upload happens.
                var (fileExists, faId) = await _database.FileArchive.ExistsAsync(changedFile.Id);
                if (newFileIds.Contains(changedFile.Id) && !fileExists)
                {
                    faId = await _database.FileArchive.PutFileInArchiveAsync(changedFile.Dto.Body);
                }

                var (objId, faId2) = await writer.GetFaInfoByFileAsync(changedFile.Id);
                // Both Guid.Empty values mean the mediator has no record for the file yet.
                if (objId == Guid.Empty && faId2 == Guid.Empty)
                {
                    await writer.MediateAddFileToFileArchiveAsync(changedFile.Id, relatedObject.Id, faId);
                }
                else if (objId != relatedObject.Id)
                {
                    throw new ChangeObjectException(
                        $"New file {changedFile.Id} is already linked to different object {relatedObject.Id}",
                        changes.First().New.Id, changesetIdentity);
                }
                else if (faId2 != faId)
                {
                    throw new ChangeObjectException(
                        $"Data inconsistency: file {changedFile.Id} is assigned to FA {faId} or does not exists, but mediator table indicates it should belong to FA {faId2}",
                        changes.First().New.Id, changesetIdentity);
                }
            }

            // Removed files are deleted from the archive and unlinked only after all new links
            // have been checked.
            var removedFilesCollection = changes.SelectMany(x => x.GetRemovedFiles());
            await RemoveFilesAndMediatorReferencesAsync(removedFilesCollection, writer);
        }

        /// <summary>
        /// For each id the body is deleted from the archive first, then the mediator link is
        /// removed.
        /// </summary>
        private async Task RemoveFilesAndMediatorReferencesAsync(IEnumerable<Guid> fileGuids, IServerStorage writer)
        {
            foreach (var fileId in fileGuids)
            {
                await _database.FileArchive.DeleteFileFromArchiveAsync(fileId);
                await writer.MediateRemoveFileFromFileArchiveAsync(fileId);
            }
        }

        /// <summary>
        /// Trims old file snapshots when the object's type sets a version limit for an extension
        /// used by its files. It returns null when there is no type, no limit configuration, no
        /// earlier live snapshot, no matching extension, a limit below 1, or a count within the
        /// limit. Example: 5 earlier snapshots with 2 already deleted gives 3 live ones, so the new
        /// version is number 4. With a largest matching limit of 2, 2 snapshots are trimmed,
        /// starting at index 5 - 3 = 2.
        /// </summary>
        private async Task<SnapshotsDeletionResult?> LimitSnapshotsAsync(DObject obj, IServerStorage writer)
        {
            IEnumerable<VersionsLimitTypeConfiguration> versionsLimitTypeConfigurations;
            if (!_database.MetadataStorage.TypesCache.Types.TryGetValue(obj.TypeId, out var type))
            {
                return null;
            }

            if (!type.TryGetVersionsLimitConfigurations(out versionsLimitTypeConfigurations)) return null;

            // File names come from all earlier snapshots and the actual one, deleted or not, so a
            // limit applies if the extension was ever used on the object.
            var fileNames = obj.PreviousFileSnapshots.SelectMany(s => s.Files).Select(f => f.Name)
                .Concat(obj.ActualFileSnapshot.Files.Select(f => f.Name)).Distinct().ToList();
            var numberOfFilesSnapshots = obj.PreviousFileSnapshots.Count(s => !s.IsDeleted);
            // Counts the actual snapshot as the newest version, after the live earlier ones.
            var indexOfNewVersion = numberOfFilesSnapshots + 1;
            if (indexOfNewVersion == 1)
            {
                return null;
            }

            // Extensions match the end of a file name, ignoring case, and only configurations
            // matching at least one file name are used.
            var limitTypes = versionsLimitTypeConfigurations
                .Where(c => fileNames.Any(f => f.EndsWith(c.FileExtension, StringComparison.InvariantCultureIgnoreCase)))
                .ToList();
            if (!limitTypes.Any())
            {
                return null;
            }

            // get maximum limit
            var userInitHistoryLimit = limitTypes.Select(c => c.Limit).Max();
            // A limit below 1 switches trimming off for the object.
            if (userInitHistoryLimit < 1)
            {
                return null;
            }

            if (indexOfNewVersion <= userInitHistoryLimit)
            {
                return null;
            }

            var deleteFileSnapshotsCount = indexOfNewVersion - userInitHistoryLimit;
            // The index math treats the first Count minus live entries as the already deleted
            // ones, so this is where the oldest live snapshot starts.
            var firstFileSnapshotIndex = obj.PreviousFileSnapshots.Count - numberOfFilesSnapshots;

            for (var i = 0; i < deleteFileSnapshotsCount; i++)
            {
                var deletedFileSnapshot = obj.PreviousFileSnapshots[firstFileSnapshotIndex + i];
                foreach (var file in deletedFileSnapshot.Files)
                {
                    // The file is flagged deleted in the snapshot even if its body is still in
                    // use.
                    file.IsDeleted = true;
                    // A body still used by the actual snapshot is kept in the archive and the
                    // mediator.
                    var hasOtherFiles = obj.ActualFileSnapshot.Files
                        .Any(f => f.Body.Id == file.Body.Id);
                    if (hasOtherFiles)
                    {
                        continue;
                    }

                    await writer.MediateRemoveFileFromFileArchiveAsync(file.Body.Id);
                    await _database.FileArchive.DeleteFileFromArchiveAsync(file.Body.Id);
                }
            }

            // Reports how many snapshots were trimmed on this object, for the journal.
            return new SnapshotsDeletionResult(obj.Id, deleteFileSnapshotsCount);
        }

        #endregion
        #region Get objects

        /// <summary>
        /// Returns null when the id does not exist. An unreadable object comes back in forbidden
        /// form, not as null.
        /// </summary>
        public async Task<DObject> GetObjectAsync(Guid id, INPerson person)
        {
            return (await GetObjectsAsync(new[] { id }, person)).FirstOrDefault();
        }

        /// <summary>
        /// Rejects a null or empty id array. Missing ids are left out of the result, so the list
        /// can be shorter than ids.
        /// </summary>
        public async Task<List<DObject>> GetObjectsAsync(Guid[] ids, INPerson person)
        {
            if (ids == null) throw new ArgumentNullException(nameof(ids));
            if (ids.Length == 0) throw new ArgumentException("ids.Length");
            return await LoadObjectsAsync(ids, person);
        }

        /// <summary>
        /// For each existing object returns the object, or its forbidden form if the person cannot
        /// read it, with its access level and the child types the person may create under it.
        /// Missing ids are skipped. The access list is cleared on every returned object.
        /// </summary>
        public async Task<List<(DObject, AccessLevel, List<int>)>> GetObjectsWithAccessRightsAsync(Guid[] ids, INPerson person)
        {
            if (ids == null) throw new ArgumentNullException(nameof(ids));
            if (ids.Length == 0) throw new ArgumentException("ids.Length");

            var requestSubject = AccessSubject.ByPerson(person);
            var result = new List<(DObject, AccessLevel, List<int>)>();

            foreach (var id in ids)
            {
                var obj = await _database.CachingLayer.GetObjectAsync(id);
                if (obj == null)
                    continue;

                var accessLevel = await _database.ObjectSecurity.CalcAccessAsync(obj, requestSubject, AccessFlags.None);

                // A type missing from the cache gives no child types, not an error.
                _database.MetadataStorage.TypesCache.Types.TryGetValue(obj.TypeId, out var type);
                var typesAvailableToCreateHere = type?.Children ?? new List<int>();
                var availableChildrenTypes = new List<int>();
                foreach(var child in typesAvailableToCreateHere)
                {
                    // Each child type allowed by the type definition is checked separately, so the
                    // list holds only types the person may actually create here.
                    if (await _database.ObjectSecurity.DemandCreateAsync(obj, child, requestSubject))
                    {
                        availableChildrenTypes.Add(child);
                    }
                }
                
                var objectCopy = accessLevel.HasFlag(AccessLevel.Read)
                    ? obj.Clone()
                    : obj.ToForbidden();
                objectCopy.Access.Clear(); 
                result.Add((objectCopy, accessLevel, availableChildrenTypes));
            }

            return result;
        }

        /// <summary>
        /// Reads the changeset range from the caching layer, not from storage.
        /// </summary>
        public Task<IReadOnlyList<DChangeset>> GetChangesetsAsync(long first, long last)
        {
            return _database.CachingLayer.GetChangesetsAsync(first, last);
        }

        /// <summary>
        /// Looks up each id in order and fails on the first missing one, so there is no partial
        /// result.
        /// </summary>
        public async Task<IEnumerable<DHistoryItem>> GetHistoryItemsAsync(Guid[] ids)
        {
            var reader = _database.ServerStoragePool.Reader;
            var result = new List<DHistoryItem>();
            foreach (var id in ids)
            {
                var hi = await reader.GetHistoryItemAsync(id);
                if (hi == null)
                {
                    throw new PilotServerNotFoundException($"HistoryItem {id} does not exist");
                }

                result.Add(hi);
            }

            return result;
        }

        /// <summary>
        /// The object must exist and be readable by the person, or an exception is thrown. Records
        /// come with the inheritable ones, computed against an empty pending-change map.
        /// </summary>
        public async Task<IEnumerable<AccessRecord>> LoadAccessRecordsAsync(Guid objectId, INPerson person, bool ignoreSecretInfo = false)
        {
            var obj = await GetViewableObjectAsync(objectId, person);
            return await _database.ObjectSecurity.GetAccessRecordsWithInheritableAsync(obj, new Dictionary<Guid, INChange>(), ignoreSecretInfo);
        }

        /// <summary>
        /// The person must be able to read the object, but the access level is computed for the
        /// given subject, which may be someone else.
        /// </summary>
        public async Task<AccessLevel> CalcAccessAsync(Guid objectId, INPerson person, IAccessSubject subject, AccessFlags flags)
        {
            var obj = await GetViewableObjectAsync(objectId, person);
            return await _database.ObjectSecurity.CalcAccessAsync(obj, subject, flags);
        }

        /// <summary>
        /// Throws not-found for a missing object and access-denied without Read, so callers always
        /// get a readable object.
        /// </summary>
        private async Task<DObject> GetViewableObjectAsync(Guid objectId, INPerson person)
        {
            var obj = await _database.CachingLayer.GetObjectAsync(objectId);
            if (obj == null)
                throw new PilotServerNotFoundException($"Object {objectId} not found");

            var access = await _database.ObjectSecurity.CalcAccessAsync(obj, AccessSubject.ByPerson(person), AccessFlags.None);
            if (!access.HasFlag(AccessLevel.Read))
                throw new PilotServerAccessDeniedException($"Access denied. Object id: {objectId}");

            return obj;
        }

        /// <summary>
        /// Rebases each client change on the stored object. LastChange values from the client are
        /// reset to 0 so the client cannot supply them. Creating an id that already exists fails as
        /// IdDuplicated. Editing an object that no longer exists fails as OutdatedClient. Otherwise
        /// the client's diff is applied to the stored object, so fields the client did not change
        /// keep their stored values.
        /// </summary>
        private static async Task<List<DChange>> MergeChangeWithStoredObjectAsync(IObjectLoader loader, DChangesetData changes)
        {
            var mergedChanges = new List<DChange>();
            foreach (var change in changes.Changes)
            {
                change.New.LastChange = 0L;
                if (change.Old != null)
                {
                    change.Old.LastChange = 0L;
                }
                var old = await loader.LoadObjectAsync(change.New.Id);
                if (change.Old == null && old != null)
                {
                    throw new ChangeObjectException($"Object with id {change.New.Id} already exists", change.New.Id, changes.Identity,
                            ChangeObjectErrorKind.IdDuplicated);
                }
                
                if (old == null)
                {
                    if (change.Old != null)
                    {
                        throw new ChangeObjectException($"Object with id {change.New.Id} does not exist", change.New.Id, changes.Identity, 
                            ChangeObjectErrorKind.OutdatedClient);
                    }
                    mergedChanges.Add(change);
                }
                else
                {
                    try
                    {
                        // Any error while applying the diff is rethrown as a ChangeObjectException
                        // tagged with the object and changeset.
                        var dModified = Change.ApplyTo(old, change);
                        mergedChanges.Add(new DChange(old.Dto, dModified, change.HistoryItemId));
                    }
                    catch (Exception ex)
                    {
                        throw new ChangeObjectException(ex.Message, change.New.Id, changes.Identity);
                    }
                }
            }

            return mergedChanges;
        }

        /// <summary>
        /// Snapshot Created values must be unique within one object. Two snapshots with the same
        /// Created value make the changeset fail.
        /// </summary>
        private static void ValidateDateTime(INObject obj, Guid changesetIdentity)
        {
            var allSnapshotDates = obj.AllSnapshots().GroupBy(c => c.Created);
            var duplicatedDates = allSnapshotDates.Any(grp => grp.Count() > 1);

            if (duplicatedDates)
            {
                throw new ChangeObjectException($"Duplicated snapshot created datetime in object id = {obj.Id}", obj.Id, changesetIdentity);
            }
        }

        /// <summary>
        /// The tombstone carries only the id and a Deleted state, set by the person with their
        /// first position as the actor. All of the old object's file bodies are queued for
        /// deletion, and its history item id is Guid.Empty.
        /// </summary>
        private static void DeletePermanently(DObject obj, DatabaseChangeInfo changeInfo, INPerson person, DateTime modifiedDate)
        {
            changeInfo.AddFileBodiesToDelete(obj.GetObjectFileBodies());
            var newObj = new DObject { Id = obj.Id };
            newObj.StateInfo.SetState(ObjectState.Deleted, person.Id, person.Positions.First());
            changeInfo.AddChangedObject(obj, newObj, Guid.Empty, person.Id, modifiedDate);
        }

        /// <summary>
        /// Applies only the difference between old and new subscriber sets. Example: old {1, 2} and
        /// new {2, 3} adds 3 and removes 1. A new object counts as having no old subscribers.
        /// </summary>
        private async Task UpdateSubscriptionsAsync(INChange change, IServerStorage writer)
        {
            var oldSubscribers = new HashSet<int>(change.Old?.Subscribers ?? Array.Empty<int>());
            var subscribers = new HashSet<int>(change.New.Subscribers);

            if (oldSubscribers.SetEquals(subscribers))
                return;

            var newSubscribers = subscribers.Except(oldSubscribers);
            var removedSubscribers = oldSubscribers.Except(subscribers);

            foreach (var newSubscriber in newSubscribers)
            {
                await writer.AddSubscriptionAsync(change.New.Id, newSubscriber);
            }
            foreach (var removedSubscriber in removedSubscribers)
            {
                await writer.RemoveSubscriptionAsync(change.New.Id, removedSubscriber);
            }
        }

        /// <summary>
        /// Unreadable objects come back in forbidden form and missing ones are skipped, so the
        /// result keeps request order without gaps.
        /// </summary>
        private async Task<List<DObject>> LoadObjectsAsync(Guid[] ids, INPerson person)
        {
            var accessSubject = AccessSubject.ByPerson(person);
            var result = new List<DObject>(ids.Length);
            foreach (var id in ids)
            {
                var obj = await LoadObjectAsync(id, accessSubject);
                if (obj != null)
                {
                    result.Add(obj);
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the user action log entry for the changeset and, if any snapshots were trimmed, a
        /// separate entry for that. It also passes the changeset and the two timestamps to the
        /// object change logger. Logging is skipped when the configuration flag tells
        /// UserActionLogger to ignore user actions.
        /// </summary>
        private async Task JournalChangesAsync(DChangesetData changesetData, IReadOnlyCollection<INChange> changes, IReadOnlyCollection<SnapshotsDeletionResult> snapshotsDeletionResults, Exception exception, INPerson person, string address, DateTime timestampBefore)
        {
            // One timestamp is shared by both journal entries of this changeset.
            var timestampAfter = DateTime.UtcNow;
            await _database.ServerStoragePool.UseJournalWriterAsync(async (journal) =>
            {
                var journalLogger = new UserActionLogger(_database, _databaseLogicConfiguration.IgnoreUserActionsLogging);
                await journalLogger.LogChangesAsync(address, changesetData.Identity, timestampAfter, changes, person,
                    exception, journal);
                if (snapshotsDeletionResults.Any())
                {
                    await journalLogger.LogSnapshotsDeletionAsync(address, timestampAfter, snapshotsDeletionResults, person, journal);
                }
                
                _database.ObjectChangeLogger.LogAsync(changesetData, exception, _database, person, timestampAfter - timestampBefore);
            });
        }

        /// <summary>
        /// Returns null for a missing object and the forbidden form when Read access is absent.
        /// </summary>
        private async Task<DObject> LoadObjectAsync(Guid id, IAccessSubject accessSubject)
        {
            var obj = await _database.CachingLayer.GetObjectAsync(id);
            if (obj is null)
            {
                return null;
            }

            var accessLevel = await _database.ObjectSecurity.CalcAccessAsync(obj, accessSubject, AccessFlags.None);
            if (!accessLevel.HasFlag(AccessLevel.Read))
            {
                obj = obj.ToForbidden();
            }

            return obj;
        }

        /// <summary>
        /// Returns an empty collection for an unknown object instead of throwing.
        /// </summary>
        public async Task<IReadOnlyCollection<int>> GetSubscribersAsync(Guid objId)
        {
            var obj = await _database.CachingLayer.GetObjectAsync(objId);
            if (obj is null)
            {
                return Array.Empty<int>();
            }

            return await GetSubscribersAsync(_database, obj);
        }
        #endregion

        /// <summary>
        /// Merges the object's own subscribers with those stored for its Context, without
        /// duplicates.
        /// </summary>
        public static async Task<IReadOnlyCollection<int>> GetSubscribersAsync(IDatabase database, INObject obj)
        {
            var result = new HashSet<int>(obj.Subscribers);
            var subscribers = await database.ServerStoragePool.Reader.GetSubscribersAsync(obj.Context);
            result.UnionWith(subscribers);
            return result;
        }

        /// <summary>
        /// The four public org-structure entry points differ only in which logger records each
        /// change. Admin variants log the admin login and address, and user variants log the acting
        /// person.
        /// </summary>
        public Task<DOrgStructureChangeResult> ChangeOrganisationUnitsByServerAdminAsync(DOrganisationUnitChangeset changeset, string adminIpAddress, string adminLogin, IAdminActionLogger adminActionLogger)
        {
            return ChangeOrganisationUnitsAsync(changeset,
                (old, @new, journal) => adminActionLogger.LogOrgUnitChangeAsync(adminIpAddress, adminLogin, DateTime.UtcNow, old, @new, journal),
                (old, @new, journal) => adminActionLogger.LogPersonChangeAsync(adminIpAddress, adminLogin, DateTime.UtcNow, old, @new, journal));
        }

        public Task<DOrgStructureChangeResult> ChangeOrganisationUnitsByUserAsync(DOrganisationUnitChangeset changeset, string ipAddress, INPerson changedByPerson, IUserActionLogger userActionLogger)
        {
            return ChangeOrganisationUnitsAsync(changeset,
                (old, @new, journal) => userActionLogger.LogOrgUnitChangeAsync(ipAddress, DateTime.UtcNow, old, @new, changedByPerson, journal),
                (old, @new, journal) => userActionLogger.LogPersonChangeAsync(ipAddress, DateTime.UtcNow, old, @new, changedByPerson, journal));
        }

        public Task<DOrgStructureChangeResult> ChangePeopleByServerAdminAsync(DPersonChangeset changeset, string adminIpAddress, string adminLogin, IAdminActionLogger adminActionLogger)
        {
            return ChangePeopleAsync(changeset,
                (old, @new, journal) => adminActionLogger.LogOrgUnitChangeAsync(adminIpAddress, adminLogin, DateTime.UtcNow, old, @new, journal),
                (old, @new, journal) => adminActionLogger.LogPersonChangeAsync(adminIpAddress, adminLogin, DateTime.UtcNow, old, @new, journal));
        }

        public Task<DOrgStructureChangeResult> ChangePeopleByUserAsync(DPersonChangeset changeset, string ipAddress, INPerson changedByPerson, IUserActionLogger userActionLogger)
        {
            return ChangePeopleAsync(changeset,
                (old, @new, journal) => userActionLogger.LogOrgUnitChangeAsync(ipAddress, DateTime.UtcNow, old, @new, changedByPerson, journal),
                (old, @new, journal) => userActionLogger.LogPersonChangeAsync(ipAddress, DateTime.UtcNow, old, @new, changedByPerson, journal));
        }

        /// <summary>
        /// Callbacks invoked inside the writer scope, with the writer's journal, once per changed
        /// org unit or person.
        /// </summary>
        private delegate Task LogOrgUnitChangeAsync(INOrganisationUnit old, INOrganisationUnit @new, IJournalStorage journal);
        private delegate Task LogPersonChangeAsync(INPerson old, INPerson @new, IJournalStorage journal);

        /// <summary>
        /// Builds, but does not apply, a people changeset from directory data for people the
        /// predicate selects. People whose directory lookup fails or finds nothing are skipped.
        /// Every other selected person gives an entry with the stored person as old and an updated
        /// clone as new. The entry is added whatever Update returns, so the logged count includes
        /// people with no differences.
        /// </summary>
        public async Task<DPersonChangeset> SyncPeopleAsync(Func<INPerson, bool> shouldSync)
        {
            Logger.Info("Sync people started");

            var updaters = new Dictionary<int, ISyncPersonUpdater>();
            var people = _database.People;
            foreach (var person in _database.People.Values.Where(shouldSync))
            {
                var updater = await GetPersonUpdaterAsync(_database.DomainInfoProvider, person);
                if (updater != null)
                {
                    updaters[person.Id] = updater;
                }
            }

            var changes = new List<DPersonChangeData>();
            foreach (var personPair in people)
            {
                if (!updaters.TryGetValue(personPair.Value.Id, out var updater))
                {
                    continue;
                }

                var dPerson = personPair.Value.Clone();
                updater.Update(dPerson);
                var change = new DPersonChangeData(personPair.Value.Dto, dPerson);
                changes.Add(change);
            }
            Logger.Info($"Found {changes.Count} people to sync with LDAP.");
            return new DPersonChangeset(changes.ToArray());
        }

        /// <summary>
        /// Returns only org units with LastChange above the caller's last known value. For example,
        /// 5 returns those stamped 6 or higher, and 0 returns every unit stamped 1 or higher.
        /// </summary>
        public List<DOrganisationUnit> GetOrganisationUnits(long lastKnownChange)
        {
            return _database.OrganisationUnits
                .Select(x => x.Value.Dto)
                .Where(x => x.LastChange > lastKnownChange)
                .ToList();
        }

        /// <summary>
        /// Same delta rule as GetOrganisationUnits, applied to people.
        /// </summary>
        public List<DPerson> GetPeople(long lastKnownChange)
        {
            return _database.People
                .Select(x => x.Value.Dto)
                .Where(x => x.LastChange > lastKnownChange)
                .ToList();
        }       

        /// <summary>
        /// Locks the people table, then the org unit table, reloads both into memory and works out
        /// the next LastChange for each as the last stored value plus one. It applies the changeset
        /// in the builder, then writes and logs every changed org unit and every person whose
        /// recomputed data differ. The metadata storage is notified after the writer scope ends,
        /// and only for non-empty lists.
        /// </summary>
        private async Task<DOrgStructureChangeResult> ChangeOrganisationUnitsAsync(DOrganisationUnitChangeset changeset,
            LogOrgUnitChangeAsync logOrgUnitChangeAsync, LogPersonChangeAsync logPersonChangeAsync)
        {
            PersistedInputValidator.Validate(changeset);

            var updatedStructure = await _database.ServerStoragePool.UseWriterAsync(async (writer, journal) =>
            {
                // Both tables are locked before reloading, so the in-memory copy matches the
                // stored state while the changes are made.
                await writer.LockPeopleTableAsync();
                await writer.LockOrgUnitTableAsync();

                // All changes in this call share one LastChange stamp per table. For example,
                // units last stamped 17 get 18.
                var nextOrgUnitLastChange = (long)await _database.InvalidateOrgUnitsAsync(writer) + 1;
                var nextPersonLastChange = (long)await _database.InvalidatePeopleAsync(writer) + 1;

                var orgStructureBuilder = new OrgStructureBuilder(_database.OrganisationUnits, _database.People);
                ChangeOrganisationUnitsCore(changeset, orgStructureBuilder);

                var updatedOrgUnits = new List<DOrganisationUnit>();
                var updatedPeople = new List<DPerson>();

                var changedOrgUnits = orgStructureBuilder.GetChangedOrgUnits();
                foreach (var change in changedOrgUnits)
                {
                    var newOrgUnit = change.Item2.Dto;
                    newOrgUnit.LastChange = nextOrgUnitLastChange;
                    await writer.UpdateOrganisationUnitAsync(newOrgUnit);
                    await logOrgUnitChangeAsync(change.Item1, change.Item2, journal);
                    updatedOrgUnits.Add(newOrgUnit);
                }

                var changedPeople = orgStructureBuilder.GetChangedPeople();
                // People are touched whenever a change could affect their derived positions. Only
                // those whose recomputed data differ from the stored version are written, stamped
                // and logged.
                foreach (var personInfo in changedPeople.Values)
                {
                    var newPerson = personInfo.Item2;
                    if (!newPerson.Equals(personInfo.Item1))
                    {
                        newPerson.LastChange = nextPersonLastChange;
                        await writer.UpdatePersonDataAsync(newPerson);
                        await logPersonChangeAsync(personInfo.Item1, newPerson, journal);
                        updatedPeople.Add(newPerson);
                    }
                }

                return (updatedOrgUnits, updatedPeople);
            });

            var updatedOrgUnits = updatedStructure.Item1;
            var updatedPeople = updatedStructure.Item2;
            if (updatedOrgUnits.Any())
            {
                _database.MetadataStorage.OnOrganisationUnitsChanged(updatedOrgUnits);
            }

            if (updatedPeople.Any())
            {
                _database.MetadataStorage.OnPeopleChanged(updatedPeople);
            }

            return new DOrgStructureChangeResult(updatedPeople, updatedOrgUnits);
        }

        /// <summary>
        /// Same flow as the org-unit version but applies a people changeset. Deleting a person can
        /// clear them from org units, so changed org units are written as well. People are saved
        /// through UpdatePersonAsync, which also handles password hashes.
        /// </summary>
        private async Task<DOrgStructureChangeResult> ChangePeopleAsync(DPersonChangeset changeset,
            LogOrgUnitChangeAsync logOrgUnitChangeAsync, LogPersonChangeAsync logPersonChangeAsync)
        {
            PersistedInputValidator.Validate(changeset);

            var updatedStructure = await _database.ServerStoragePool.UseWriterAsync(async (writer, journal) =>
            {
                await writer.LockPeopleTableAsync();
                await writer.LockOrgUnitTableAsync();

                var nextOrgUnitLastChange = (long)await _database.InvalidateOrgUnitsAsync(writer) + 1;
                var nextPersonLastChange = (long)await _database.InvalidatePeopleAsync(writer) + 1;

                var orgStructureBuilder = new OrgStructureBuilder(_database.OrganisationUnits, _database.People);
                ChangePeopleCore(changeset, orgStructureBuilder);

                var updatedOrgUnits = new List<DOrganisationUnit>();
                var updatedPeople = new List<DPerson>();

                var changedOrgUnits = orgStructureBuilder.GetChangedOrgUnits();
                foreach (var change in changedOrgUnits)
                {
                    var newOrgUnit = change.Item2.Dto;
                    newOrgUnit.LastChange = nextOrgUnitLastChange;
                    await writer.UpdateOrganisationUnitAsync(newOrgUnit);
                    await logOrgUnitChangeAsync(change.Item1, newOrgUnit, journal);
                    updatedOrgUnits.Add(newOrgUnit);
                }

                var changedPeople = orgStructureBuilder.GetChangedPeople();
                foreach (var personInfo in changedPeople)
                {
                    // Item3 holds the password hash computed for this person, or null when the
                    // password did not change.
                    if(await UpdatePersonAsync(writer, personInfo.Key, personInfo.Value.Item1, personInfo.Value.Item2,personInfo.Value.Item3, nextPersonLastChange))
                    {
                        updatedPeople.Add(personInfo.Value.Item2);
                        await logPersonChangeAsync(personInfo.Value.Item1, personInfo.Value.Item2, journal);
                    }
                }

                return (updatedOrgUnits, updatedPeople);
            });

            var updatedOrgUnits = updatedStructure.Item1;
            var updatedPeople = updatedStructure.Item2;
            if (updatedPeople.Any())
            {
                _database.MetadataStorage.OnPeopleChanged(updatedPeople);
            }

            if (updatedOrgUnits.Any())
            {
                _database.MetadataStorage.OnOrganisationUnitsChanged(updatedOrgUnits);
            }

            return new DOrgStructureChangeResult(updatedPeople, updatedOrgUnits);
        }

        /// <summary>
        /// Applies org-unit changes in the builder. Deletion state is first spread to descendants,
        /// then each change is rebased on the stored unit. Each change is validated, then new units
        /// get ids and the parent-children links are kept in step. Finally every person whose
        /// derived position data could change is recomputed.
        /// </summary>
        private static void ChangeOrganisationUnitsCore(DOrganisationUnitChangeset changeset, OrgStructureBuilder orgStructureBuilder)
        {
            var builder = WithDependentChanges(changeset.Changes, orgStructureBuilder);
            var mergedChanges = MergeChangesToStoredOrgUnit(builder, orgStructureBuilder);
            // New ids continue from the current maximum, with 0 if there are no units. With a
            // current maximum of 12, two new units get 13 and 14 in changeset order.
            var maxOrgUnitId = orgStructureBuilder.EnumerateOrgUnits().Select(x => x.Id).DefaultIfEmpty().Max();
            var affectedPeople = new HashSet<int>();

            foreach (var change in mergedChanges)
            {
                ValidateChange(change, orgStructureBuilder);

                if (change.Old == null)
                {
                    change.New.Id = ++maxOrgUnitId;
                    // A new unit may not name its own freshly assigned id as its parent.
                    if (change.New.Id == change.New.ParentId)
                    {
                        throw new PilotServerException("OrgUnit Id == ParentId");
                    }
                    orgStructureBuilder.AddOrgUnit(change.New);
                    // The parent's children list is updated here, so the builder always has the
                    // new unit as a child of its parent.
                    orgStructureBuilder.RequestOrgUnitChanging(change.New.ParentId).Children.Add(change.New.Id);
                }
                else
                {
                    var savedOrgUnit = orgStructureBuilder.RequestOrgUnitChanging(change.New.Id);
                    // Copies the merged values onto the builder's working copy of the stored unit.
                    change.New.AssignTo(savedOrgUnit);

                    if (change.Old.ParentId != change.New.ParentId)
                    {
                        // Moving a unit removes it from the old parent's children. It fails if it
                        // was not listed there, and is skipped when the old parent is the
                        // no-parent value.
                        if (change.Old.ParentId != NoParentOrgUnitId &&
                            !orgStructureBuilder.RequestOrgUnitChanging(change.Old.ParentId).Children.Remove(change.New.Id))
                        {
                            throw new PilotServerException($"OrgUnit with Id = {change.New.Id} is not a child of {change.Old.ParentId}");
                        }

                        if (change.New.ParentId != NoParentOrgUnitId)
                        {
                            var newParentOrgUnit = orgStructureBuilder.RequestOrgUnitChanging(change.New.ParentId);

                            if (newParentOrgUnit.Children.Contains(change.New.Id))
                            {
                                throw new PilotServerException($"OrgUnit with Id = {change.New.Id} is already a child of {change.New.ParentId}");
                            }

                            // If the unit appears on the path to its new parent, the move would
                            // create a cycle.
                            if (orgStructureBuilder.FindPathToOrgUnit(change.New.ParentId).Contains(change.New.Id))
                            {
                                throw new PilotServerException($"Found recursion in org unit tree with ID = {change.New.Id}");
                            }

                            newParentOrgUnit.Children.Add(change.New.Id);
                        }
                    }
                }

                // Affected people are collected across all changes so each person is recomputed
                // once.
                affectedPeople.UnionWith(GetAffectedPeople(change, orgStructureBuilder));
            }

            InvalidatePeople(affectedPeople, orgStructureBuilder);
        }

        /// <summary>
        /// Rebuilds Positions, Groups, BossOf and AllOrgUnits for the given people from the whole
        /// org structure. Those fields are cleared first, then refilled by scanning every unit, so
        /// stale entries cannot survive. The main position goes first in Positions, then permanent
        /// vice positions and active vice positions in scan order. AllOrgUnits becomes the union of
        /// the paths to each position and group.
        /// </summary>
        internal static void InvalidatePeople(HashSet<int> affectedPeople, OrgStructureBuilder orgStructureBuilder)
        {
            var affectedPeopleStructures = new Dictionary<int, DPerson>();
            foreach (var peopleId in affectedPeople)
            {
                // A null hash means the working copy is requested without a password change.
                var affectedPerson = orgStructureBuilder.RequestPersonChanging(peopleId, null);
                affectedPerson.Positions.Clear();
                affectedPerson.Groups.Clear();
                affectedPerson.BossOf.Clear();
                affectedPerson.AllOrgUnits.Clear();
                affectedPeopleStructures[peopleId] = affectedPerson;
            }

            foreach (var orgUnit in orgStructureBuilder.EnumerateOrgUnits())
            {
                if (orgUnit.Person != OrganisationUnitExtension.UnknownPerson && affectedPeopleStructures.TryGetValue(orgUnit.Person, out var person))
                {
                    SetOnPosition(person, orgUnit, true);
                }
                foreach (var personId in orgUnit.PermanentVicePersons)
                {
                    if (affectedPeopleStructures.TryGetValue(personId, out var permanentVicePerson))
                    {
                        SetOnPosition(permanentVicePerson, orgUnit, false);
                    }
                }

                // An active vice is set only on units whose vice list holds an affected person,
                // and only if the vice chosen as active is one of the affected people.
                if (orgUnit.VicePersons.Any(affectedPeopleStructures.ContainsKey) &&
                    TryGetActiveVicePersonId(orgUnit, orgStructureBuilder, out var activeVicePersonId) &&
                    affectedPeopleStructures.TryGetValue(activeVicePersonId, out var vicePerson))
                {
                    SetOnPosition(vicePerson, orgUnit, false);
                }

                foreach (var groupPersonId in orgUnit.GroupPersons)
                {
                    if (affectedPeopleStructures.TryGetValue(groupPersonId, out var groupPerson))
                    {
                        groupPerson.Groups.Add(orgUnit.Id);
                    }
                }
            }

            foreach (var personDetails in affectedPeopleStructures.Values)
            {
                foreach (var positionId in personDetails.Positions.Union(personDetails.Groups))
                {
                    // Path units from each position and group are added, so AllOrgUnits includes
                    // every ancestor of the person's places.
                    var path = orgStructureBuilder.FindPathToOrgUnit(positionId);
                    personDetails.AllOrgUnits.UnionWith(path);
                }
            }
        }

        /// <summary>
        /// The main position goes to index 0 and others are appended. A boss position adds its
        /// parent unit to BossOf. For example, a boss position 8 under department 3 yields
        /// Positions [8, ...] and BossOf containing 3.
        /// </summary>
        private static void SetOnPosition(DPerson person, INOrganisationUnit orgUnit, bool isMainPosition)
        {
            person.Positions.Insert(isMainPosition ? 0 : person.Positions.Count, orgUnit.Id);
            if (orgUnit.IsBoss)
            {
                person.BossOf.Add(orgUnit.ParentId);
            }
        }

        /// <summary>
        /// When a change flips IsDeleted on an existing unit, every descendant whose flag differs
        /// gets its own change to the same value. Those changes come before the triggering change
        /// in the result. Descendants already in the target state are not changed, but their
        /// children are still walked.
        /// </summary>
        private static IReadOnlyList<DOrganisationUnitChangeData> WithDependentChanges(IReadOnlyList<DOrganisationUnitChangeData> changes, OrgStructureBuilder orgStructureBuilder)
        {
            var result = new List<DOrganisationUnitChangeData>();

            foreach (var change in changes)
            {
                if (change.Old != null && change.Old.IsDeleted != change.New.IsDeleted)
                {
                    // The walk starts from the children in the new version and continues through
                    // the stored children of each visited unit.
                    var stack = new Stack<int>(change.New.Children);
                    while (stack.Any())
                    {
                        var orgId = stack.Pop();
                        var orgUnit = orgStructureBuilder.GetOrgUnit(orgId);
                        var orgUnitClone = orgUnit.Clone();
                        if (orgUnitClone.IsDeleted != change.New.IsDeleted)
                        {
                            orgUnitClone.IsDeleted = change.New.IsDeleted;
                            result.Add(new DOrganisationUnitChangeData(orgUnit.Dto, orgUnitClone));
                        }

                        foreach (var orgChild in orgUnit.Children)
                        {
                            stack.Push(orgChild);
                        }
                    }
                }
                result.Add(change);
            }
            return result;
        }

        /// <summary>
        /// Checks one merged change against structural rules before it is applied. A new unit
        /// cannot be deleted, the root cannot be deleted, and positions cannot sit directly under
        /// the root. Person fields are only for positions and group members only for groups. Vice
        /// lists must have no duplicates and no overlap. A deleted unit cannot gain people, and a
        /// person cannot hold two main positions. A new parent must be of a kind that accepts the
        /// child.
        /// </summary>
        private static void ValidateChange(DOrganisationUnitChangeData change, OrgStructureBuilder orgStructureBuilder)
        {
            if (change.Old == null && change.New.IsDeleted)
            {
                throw new PilotServerException("Can not create organization unit with IsDeleted = true.");
            }

            if (change.New.Id == OrganisationUnitExtension.OrganisationRoot && change.New.IsDeleted)
            {
                throw new PilotServerException("Root organization unit can not be deleted.");
            }

            if (change.Old == null
                && change.New.ParentId == OrganisationUnitExtension.OrganisationRoot
                && change.New.Kind == OrgUnitKind.Position)
            {
                throw new PilotServerException("Position can not be created on org structure root");
            }

            if (change.New.Kind != OrgUnitKind.Position)
            {
                if (change.New.Person != OrganisationUnitExtension.UnknownPerson
                    || change.New.VicePersons.Any() || change.New.PermanentVicePersons.Any())
                {
                    throw new PilotServerException("Can't set person on department");
                }
                if (change.New.IsBoss)
                {
                    throw new PilotServerException("IsBoss can be set only for positions");
                }
            }

            switch (change.New.Kind)
            {
                case OrgUnitKind.Position:
                    if (change.New.VicePersons.GroupBy(x => x).Any(i => i.Count() > 1))
                    {
                        throw new PilotServerException("Can't add duplicate vice persons.");
                    }
                    if (change.New.PermanentVicePersons.GroupBy(x => x).Any(i => i.Count() > 1))
                    {
                        throw new PilotServerException("Can't add duplicate permanent vice persons.");
                    }
                    if (change.New.VicePersons.Intersect(change.New.PermanentVicePersons).Any())
                    {
                        throw new PilotServerException("Vice person can't be permanent and non-permanent at the same time.");
                    }
                    break;
            }

            if (change.New.Kind != OrgUnitKind.Group && change.New.GroupPersons.Any())
            {
                throw new PilotServerException("GroupPersons can be changed only for groups");
            }

            if (change.New.IsDeleted)
            {
                // Old is known to be non-null here because creating a deleted unit was rejected
                // above.
                if (change.Old!.Person != change.New.Person && change.New.Person != OrganisationUnitExtension.UnknownPerson)
                {
                    throw new PilotServerException("Person can not be assigned to deleted org unit");
                }

                if (change.New.VicePersons.Except(change.Old.VicePersons ?? new List<int>()).Any())
                {
                    throw new PilotServerException("Vice person can not be assigned to deleted org unit");
                }

                if (change.New.PermanentVicePersons.Except(change.Old.PermanentVicePersons ?? new List<int>()).Any())
                {
                    throw new PilotServerException("Permanent vice person can not be assigned to deleted org unit");
                }

                if (change.New.GroupPersons.Except(change.Old.GroupPersons ?? new List<int>()).Any())
                {
                    throw new PilotServerException("Group person can not be assigned to deleted org unit");
                }
            }

            // Runs only when a person is newly assigned. It fails if any other position of that
            // person already has them as the main person.
            if (change.New.Person != OrganisationUnitExtension.UnknownPerson && change.Old?.Person != change.New.Person)
            {
                var person = orgStructureBuilder.GetPerson(change.New.Person);
                foreach (var positionId in person.Positions.Where(x => x != change.New.Id))
                {
                    var position = orgStructureBuilder.GetOrgUnit(positionId);
                    if (position.Person == person.Id)
                    {
                        throw new PilotServerException($"Person with ID = {person.Id} is already assigned to another position");
                    }
                }
            }

            // The parent-kind rules apply only to new units and moves.
            if (change.New.ParentId != NoParentOrgUnitId && change.Old?.ParentId != change.New.ParentId)
            {
                var orgUnit = orgStructureBuilder.GetOrgUnit(change.New.ParentId);
                switch (change.New.Kind)
                {
                    case OrgUnitKind.Position:
                        if (orgUnit.Kind != OrgUnitKind.Department)
                        {
                            throw new PilotServerException("Only departments can have child positions");
                        }

                        if (orgUnit.Id == OrganisationUnitExtension.OrganisationRoot)
                        {
                            throw new PilotServerException("Root positions are not allowed");
                        }
                        break;
                    case OrgUnitKind.Department:
                        if (orgUnit.Kind != OrgUnitKind.Department)
                        {
                            throw new PilotServerException("Only departments can have child departments");
                        }
                        break;
                    case OrgUnitKind.Group:
                        if (orgUnit.Id != OrganisationUnitExtension.OrganisationRoot && orgUnit.Kind != OrgUnitKind.Group)
                        {
                            throw new PilotServerException("Only groups or root can have child groups");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// A vice is active only when the unit has no main person or that person is inactive. It is
        /// then the first vice in list order who exists and is neither deleted nor inactive.
        /// Example: main person inactive and vices [a, b] with a deleted gives b.
        /// </summary>
        private static bool TryGetActiveVicePersonId(INOrganisationUnit orgUnit, OrgStructureBuilder orgStructureBuilder, out int activeVicePersonId)
        {
            if (orgUnit.Person != OrganisationUnitExtension.UnknownPerson &&
                orgStructureBuilder.TryGetPerson(orgUnit.Person, out var person) &&
                !person.IsInactive)
            {
                activeVicePersonId = OrganisationUnitExtension.UnknownPerson;
                return false;
            }

            foreach (var vicePersonId in orgUnit.VicePersons)
            {
                if (orgStructureBuilder.TryGetPerson(vicePersonId, out var vicePerson) &&
                    !vicePerson.IsDeleted && !vicePerson.IsInactive)
                {
                    activeVicePersonId = vicePersonId;
                    return true;
                }
            }

            activeVicePersonId = OrganisationUnitExtension.UnknownPerson;
            return false;
        }

        /// <summary>
        /// New units are applied onto null and edits onto the builder's stored unit, so the
        /// result's Old is the stored version rather than the client's.
        /// </summary>
        private static List<DOrganisationUnitChangeData> MergeChangesToStoredOrgUnit(IReadOnlyList<DOrganisationUnitChangeData> changes, 
            OrgStructureBuilder orgStructureBuilder)
        {
            var dChanges = new List<DOrganisationUnitChangeData>();

            foreach (var change in changes)
            {
                var orgUnit = change.Old != null ? orgStructureBuilder.GetOrgUnit(change.New.Id) : null;
                var resultChange = new DOrganisationUnitChangeData(orgUnit?.Dto, OrgUnitChangeApply.ApplyTo(orgUnit, change));
                dChanges.Add(resultChange);
            }

            return dChanges;
        }

        /// <summary>
        /// Finds who must be recomputed after one unit change. For a new unit that is everyone on
        /// it. For an edit it is the old and new main person when the person or boss flag changes,
        /// and all old and new vices when the person or vice order changes. It also includes
        /// permanent vices and group members that were added or removed, and the whole subtree when
        /// the unit moves.
        /// </summary>
        private static IEnumerable<int> GetAffectedPeople(DOrganisationUnitChangeData change,
            OrgStructureBuilder orgStructureBuilder)
        {
            var affectPeople = new HashSet<int>();
            if (change.Old == null)
            {
                affectPeople.UnionWith(GetAllOrgUnitPeople(change.New));
                return affectPeople;
            }

            if (change.Old.Person != change.New.Person || change.Old.IsBoss != change.New.IsBoss)
            {
                if (change.Old.Person != OrganisationUnitExtension.UnknownPerson)
                {
                    affectPeople.Add(change.Old.Person);
                }
                if (change.New.Person != OrganisationUnitExtension.UnknownPerson)
                {
                    affectPeople.Add(change.New.Person);
                }
            }

            // Vice order is compared, not just membership, because the active vice is the first
            // eligible one in the list.
            if (change.Old.Person != change.New.Person ||
                !change.Old.VicePersons.SequenceEqual(change.New.VicePersons))
            {
                affectPeople.UnionWith(change.Old.VicePersons);
                affectPeople.UnionWith(change.New.VicePersons);
            }

            affectPeople.UnionWith(change.New.PermanentVicePersons.Except(change.Old.PermanentVicePersons));
            affectPeople.UnionWith(change.Old.PermanentVicePersons.Except(change.New.PermanentVicePersons));

            affectPeople.UnionWith(change.New.GroupPersons.Except(change.Old.GroupPersons));
            affectPeople.UnionWith(change.Old.GroupPersons.Except(change.New.GroupPersons));

            // A move changes the ancestor paths of everyone below the unit, so the whole subtree
            // as it stood before the change is included.
            if (change.Old.ParentId != change.New.ParentId)
            {
                var people = GetAllOrgUnitSubtreePeople(change.Old, orgStructureBuilder);
                affectPeople.UnionWith(people);
            }

            return affectPeople;
        }

        /// <summary>
        /// Yields the main person if set, then vices, permanent vices and group members without
        /// repeats. The main person can reappear if also listed elsewhere.
        /// </summary>
        private static IEnumerable<int> GetAllOrgUnitPeople(INOrganisationUnit orgUnit)
        {
            if (orgUnit.Person != OrganisationUnitExtension.UnknownPerson)
            {
                yield return orgUnit.Person;
            }
            var persons = orgUnit.VicePersons.Union(orgUnit.PermanentVicePersons).Union(orgUnit.GroupPersons);
            foreach (var person in persons)
            {
                yield return person;
            }
        }

        /// <summary>
        /// Walks the unit and its descendants depth-first, with a visited set so each unit is read
        /// once even if listed under more than one parent.
        /// </summary>
        private static IEnumerable<int> GetAllOrgUnitSubtreePeople(INOrganisationUnit orgUnit, OrgStructureBuilder orgStructureBuilder)
        {
            var result = new HashSet<int>();
            var queue = new HashSet<int>();
            var items = new Stack<INOrganisationUnit>();
            items.Push(orgUnit);
            while (items.Any())
            {
                var item = items.Pop();
                if (queue.Add(item.Id))
                {
                    result.UnionWith(GetAllOrgUnitPeople(item));
                    foreach (var child in item.Children)
                    {
                        items.Push(orgStructureBuilder.GetOrgUnit(child));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Applies people changes in the builder. A new person whose login matches a deleted person
        /// revives that record with the same id. Otherwise the new person gets the next id and a
        /// creation time. Edits are applied to the stored person, and an activity toggle recomputes
        /// the person and any vices whose active status may shift. People deleted by the changeset
        /// are then removed from every org unit through the org-unit change path.
        /// </summary>
        private static void ChangePeopleCore(DPersonChangeset changeset, OrgStructureBuilder orgStructureBuilder)
        {
            var maxPersonId = orgStructureBuilder.EnumeratePeople().Select(x => x.Id).DefaultIfEmpty().Max();

            foreach (var change in changeset.Changes)
            {
                if (change.Old == null)
                {
                    // Revival matches on Login and IsDeleted only, so the returning person keeps
                    // the old id.
                    var internallyDeletedPerson = orgStructureBuilder.EnumeratePeople().FirstOrDefault(
                        x => x.Login == change.New.Login && x.IsDeleted);
                    if (internallyDeletedPerson != null)
                    {
                        var changedPerson = orgStructureBuilder.RequestPersonChanging(internallyDeletedPerson.Id, GetPasswordHashIfChanged(change));
                        changedPerson.IsDeleted = false;
                        changedPerson.AssignFrom(change.New);
                    }
                    else
                    {
                        var newPerson = PersonChangeApply.ApplyTo(null, change);
                        // With existing ids up to 40, two new people in one changeset get 41 and
                        // 42.
                        newPerson.Id =  ++maxPersonId;
                        newPerson.CreatedUtc = DateTime.UtcNow;
                        orgStructureBuilder.AddPerson(newPerson, GetPasswordHashIfChanged(change));
                    }
                }
                else
                {
                    var changedNewPerson = orgStructureBuilder.RequestPersonChanging(change.New.Id, GetPasswordHashIfChanged(change));
                    PersonChangeApply.ApplyTo(changedNewPerson, change).AssignTo(changedNewPerson);

                    if (change.Old.IsInactive != change.New.IsInactive)
                    {
                        InvalidatePeople(GetAffectedByInactivityChangePeople(changedNewPerson, orgStructureBuilder),
                            orgStructureBuilder);
                    }
                }
            }

            // Collects everyone the builder now holds as deleted among changed people, whether
            // deleted in this changeset or already deleted before it.
            var deletedPeopleIds = orgStructureBuilder
                .GetChangedPeople()
                .Values
                .Select(x => x.Item2)
                .Where(x => x.IsDeleted)
                .Select(x => x.Id)
                .AsHashSet();

            if (!deletedPeopleIds.Any())
            {
                return;
            }

            var orgUnitsToChange = new List<DOrganisationUnitChangeData>();
            foreach(var orgUnit in orgStructureBuilder.EnumerateOrgUnits())
            {
                // Each unit is cloned and cleared of deleted people. Units that changed become
                // org-unit changes, so positions and derived data are updated through the same
                // rules as manual edits.
                var simulatedOrgUnit = orgUnit.Clone();
                var isOrgUnitPeopleChanged = DeletePeopleFromOrgUnit(simulatedOrgUnit, deletedPeopleIds);
                if (isOrgUnitPeopleChanged)
                {
                    orgUnitsToChange.Add(new DOrganisationUnitChangeData(orgUnit.Dto, simulatedOrgUnit));
                }
            }

            ChangeOrganisationUnitsCore(new DOrganisationUnitChangeset(orgUnitsToChange.ToArray()), orgStructureBuilder);
        }

        /// <summary>
        /// Decrypts the password sent by the client and returns its hash, or null when the password
        /// was not changed.
        /// </summary>
        private static string GetPasswordHashIfChanged(DPersonChangeData change)
        {
            if (!change.IsPasswordChanged)
            {
                return null;
            }

            return PasswordEx.CreateHash(AesEx.DecryptAes(change.NewPasswordEncrypted));
        }

        /// <summary>
        /// Returns the person plus every vice who might become or stop being active on units where
        /// the person matters. On a unit where the person is main, all vices are included. Where
        /// the person is a vice, only those listed after them are included. Example: vices [a, p,
        /// b] with p toggled adds b.
        /// </summary>
        private static HashSet<int> GetAffectedByInactivityChangePeople(INPerson person, OrgStructureBuilder orgStructureBuilder)
        {
            var affectedPeopleIds = new HashSet<int>{person.Id};

            foreach (var orgUnit in orgStructureBuilder.EnumerateOrgUnits())
            {
                var nextPersonIsAffected = orgUnit.Person == person.Id;

                foreach (var vicePersonId in orgUnit.VicePersons)
                {
                    if (nextPersonIsAffected)
                    {
                        affectedPeopleIds.Add(vicePersonId);
                    }

                    if (vicePersonId == person.Id)
                    {
                        nextPersonIsAffected = true;
                    }
                }
            }

            return affectedPeopleIds;
        }

        //Return true if orgUnit was changed
        private static bool DeletePeopleFromOrgUnit(DOrganisationUnit orgUnit, HashSet<int> deletedPeopleIds)
        {
            bool changed = false;

            if (orgUnit.Person != OrganisationUnitExtension.UnknownPerson && deletedPeopleIds.Contains(orgUnit.Person))
            {
                orgUnit.Person = OrganisationUnitExtension.UnknownPerson;
                changed = true;
            }

            changed |= orgUnit.VicePersons.RemoveAll(deletedPeopleIds);
            changed |= orgUnit.PermanentVicePersons.RemoveAll(deletedPeopleIds);
            changed |= orgUnit.GroupPersons.RemoveAll(deletedPeopleIds);

            return changed;
        }

        /// <summary>
        /// Writes a person only if the new version differs from the old. With a password hash the
        /// hash is stored too. A brand-new person without a password is stored with an empty hash,
        /// and otherwise only the data are stored. A password-only change stores the hash and
        /// returns false, so it is not counted or logged as a person change. Storage errors are
        /// logged with both logins and rethrown.
        /// </summary>
        private static async Task<bool> UpdatePersonAsync(IServerStorage writer, int personId, INPerson old, DPerson @new, string hash, long nextPersonLastChange)
        {
            if (@new != null && !@new.Equals(old))
            {
                try
                {
                    @new.LastChange = nextPersonLastChange;
                    if (hash != null)
                    {
                        await writer.UpdatePersonAsync(@new, hash);
                    }
                    else if (old == null)
                    {
                        await writer.UpdatePersonAsync(@new, string.Empty);
                    }
                    else
                    {
                        await writer.UpdatePersonDataAsync(@new);
                    }

                    return true;
                }
                catch
                {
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
        /// Applies directory data to a person clone and reports whether anything differed.
        /// </summary>
        private interface ISyncPersonUpdater
        {
            bool Update(DPerson person);
        }

        /// <summary>
        /// Updates login, names, contacts and account state from a domain user. A disabled account
        /// also marks the person inactive. An enabled account does not clear an inactive flag.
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
                var hasChanged = false;

                if (StringDiffers(person.Login, _domainUser.AccountName))
                {
                    person.Login = _domainUser.AccountName;
                    hasChanged = true;
                }

                if (StringDiffers(person.DisplayName, _domainUser.DisplayName))
                {
                    person.DisplayName = _domainUser.DisplayName;
                    hasChanged = true;
                }

                if (StringDiffers(person.FullNameOverride, _domainUser.FullName))
                {
                    person.FullNameOverride = _domainUser.FullName;
                    hasChanged = true;
                }

                if (StringDiffers(person.Email, _domainUser.Email))
                {
                    person.Email = _domainUser.Email;
                    hasChanged = true;
                }

                if (StringDiffers(person.Phone, _domainUser.Phone))
                {
                    person.Phone = _domainUser.Phone;
                    hasChanged = true;
                }

                if (person.AccountState != _domainUser.AccountState)
                {
                    person.AccountState = _domainUser.AccountState;
                    hasChanged = true;
                }

                if (person.AccountState == AccountStates.Disabled && !person.IsInactive)
                {
                    person.IsInactive = true;
                    hasChanged = true;
                }

                return hasChanged;
            }
        }

        /// <summary>
        /// Updates names, contacts, account state and UidDn from an LDAP user. Unlike the domain
        /// updater it leaves Login and IsInactive unchanged.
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
                var hasChanged = false;

                if (StringDiffers(person.DisplayName, _ldapUser.DisplayName))
                {
                    person.DisplayName = _ldapUser.DisplayName;
                    hasChanged = true;
                }

                if (StringDiffers(person.FullNameOverride, _ldapUser.FullName))
                {
                    person.FullNameOverride = _ldapUser.FullName;
                    hasChanged = true;
                }

                if (StringDiffers(person.Email, _ldapUser.Email))
                {
                    person.Email = _ldapUser.Email;
                    hasChanged = true;
                }

                if (StringDiffers(person.Phone, _ldapUser.Phone))
                {
                    person.Phone = _ldapUser.Phone;
                    hasChanged = true;
                }

                if (person.AccountState != _ldapUser.AccountState)
                {
                    person.AccountState = _ldapUser.AccountState;
                    hasChanged = true;
                }

                if (StringDiffers(person.UidDn, _ldapUser.UidDn))
                {
                    person.UidDn = _ldapUser.UidDn;
                    hasChanged = true;
                }

                return hasChanged;
            }
        }

        /// <summary>
        /// Prefers the domain account when the person has a Sid and the lookup finds one. Otherwise
        /// it uses LDAP when UidDn is set, looking the person up by Login. Lookup exceptions are
        /// logged and give null, so that person is skipped.
        /// </summary>
        private static async Task<ISyncPersonUpdater> GetPersonUpdaterAsync(IDomainInfoProvider domainInfoProvider, INPerson person)
        {
            try
            {
                if (!string.IsNullOrEmpty(person.Sid))
                {
                    var domainUser = domainInfoProvider.GetAdUser(person.Sid, null);
                    if (domainUser is not null)
                    {
                        return new AdSyncPersonUpdater(domainUser);
                    }
                }

                if (!string.IsNullOrEmpty(person.UidDn))
                {
                    var ldapUser = await domainInfoProvider.GetLdapUserAsync(person.Login);
                    if (ldapUser is not null)
                    {
                        return new LdapSyncPersonUpdater(ldapUser);
                    }
                }
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger(typeof(DatabaseLogic)).Error("Unable to sync person " + person.Login, ex);
            }

            return null;
        }

        /// <summary>
        /// Treats null and empty as equal. Non-empty values are compared by exact ordinal equality.
        /// For example, null vs "" is false, "" vs "x" is true, and "a" vs "A" is true.
        /// </summary>
        private static bool StringDiffers(string a, string b)
        {
            bool emptyA = string.IsNullOrEmpty(a);
            bool emptyB = string.IsNullOrEmpty(b);
            if (emptyA && emptyB) //If both empty - no difference
            {
                return false;
            }

            if (emptyA || emptyB) //If one of them empty - other is different
            {
                return true;
            }

            return !a.Equals(b);
        }

        /// <summary>
        /// Loads the settings that apply to the person. With no key it returns them all. With a key
        /// it returns a copy holding only entries whose key matches exactly, grouped under the same
        /// common and personal user keys as in the source.
        /// </summary>
        public async Task<DSettings> GetPersonalSettingsAsync(INPerson person, string settingKey = null)
        {
            var reader = _database.ServerStoragePool.Reader;
            //Load personal settings
            var settings = await SettingsHelper.GetSettingsAsync(SettingsHelper.GetPersonalSettingKeys(person),
                reader.GetSettingsAsync);

            if (string.IsNullOrEmpty(settingKey))
            {
                return settings;
            }

            var filteredSettings = new DSettings();

            foreach (var settingsCollection in settings.CommonSettings)
            {
                foreach (var settingsValue in settingsCollection.Value.Values.Where(settingsValue => settingsValue.Key.Equals(settingKey)))
                {
                    var key = settingsValue.Key;
                    var value = settingsValue.Value;
                    CopyValue(filteredSettings.CommonSettings, settingsCollection.Key, key, value);
                }
            }

            foreach (var settingsCollection in settings.PersonalSettings)
            {
                foreach (var settingsValue in settingsCollection.Value.Values.Where(settingsValue => settingsValue.Key.Equals(settingKey)))
                {
                    var key = settingsValue.Key;
                    var value = settingsValue.Value;
                    CopyValue(filteredSettings.PersonalSettings, settingsCollection.Key, key, value);
                }
            }

            return filteredSettings;
        }

        /// <summary>
        /// Creates the collection for a user key on first use, then sets or overwrites the value.
        /// </summary>
        private void CopyValue(Dictionary<int, DSettingsCollection> dictionary, int userKey, string key, string value)
        {
            if (!dictionary.TryGetValue(userKey, out var collection))
            {
                collection = new DSettingsCollection();
                dictionary[userKey] = collection;
            }

            collection.Values[key] = value;
        }

        /// <summary>
        /// Only administrators may read common settings, which are loaded for every stored common
        /// user key.
        /// </summary>
        public async Task<DSettings> GetCommonSettingsAsync(INPerson person)
        {
            if (!person.IsAdmin)
            {
                throw new PilotServerAccessDeniedException("Administrator rights are required to get common settings");
            }

            var reader = _database.ServerStoragePool.Reader;

            //Load common settings
            return await SettingsHelper.GetSettingsAsync(await reader.GetCommonSettingsUserKeysAsync(), 
                reader.GetSettingsAsync);
        }

        /// <summary>
        /// Sets one settings value for one target. A target must be given. A non-admin may only
        /// change their own personal settings, which means no org unit and their own person id. A
        /// new key is allowed only while the collection stays within the maximum count. An existing
        /// key is overwritten without a count check.
        /// </summary>
        public async Task ChangeSettingsAsync(INPerson person, DSettingsChange change)
        {
            PersistedInputValidator.Validate(change);
            if (change.OrgUnitId == UndefinedSettingsTargetId && change.PersonId == UndefinedSettingsTargetId)
            {
                throw new PilotServerException("Setting target is not defined");
            }

            if (!person.IsAdmin)
            {
                if (change.OrgUnitId != UndefinedSettingsTargetId || (change.PersonId != UndefinedSettingsTargetId &&
                                                               person.Id != change.PersonId))
                {
                    throw new PilotServerAccessDeniedException(
                        "Administrator rights are required to change common settings");
                }
            }

            // The user key is derived from the change's target, and reads and writes inside the
            // writer scope use it.
            var userKey = SettingsHelper.GetUserKey(change);
            await _database.ServerStoragePool.UseWriterAsync(async (writer) =>
            {
                // Old settings
                var oldSettings = await writer.GetSettingsAsync(userKey) ?? new DSettingsCollection();
                if (!oldSettings.Values.ContainsKey(change.Key))
                {
                    PersistedInputValidator.Count(oldSettings.Values.Count + 1,
                        PersistedInputValidator.MaxCollectionCount, "Settings.Count");
                }

                //Update with a new one
                var newSettingsValues = new DSettingsCollection();
                // The old values are copied into a fresh collection, then the changed key is set
                // and the whole collection is written back.
                foreach (var kvp in oldSettings.Values)
                {
                    newSettingsValues.Values.Add(kvp.Key, kvp.Value);
                }

                newSettingsValues.Values[change.Key] = change.Value;
                await writer.UpdateSettingsAsync(userKey, newSettingsValues);
            });
        }
    }
}
