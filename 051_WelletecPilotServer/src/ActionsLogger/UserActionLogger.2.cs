/*
 * Records journal entries for user actions: license use, failed sign-ins, snapshot deletions,
 * vice-person changes on organisation units, file reads, changesets and person edits. Each public
 * method of UserActionLogger first checks its event kind against the ignore set. It then builds a
 * DUserAction with typed additional data and runs the server extension processors through a
 * UserActionProcessorsAdapter built on a new ModifierBackend and DatabaseBackend. Any text the
 * processors return is joined into PluginAdditional before the action is written to the supplied
 * IJournalStorage. LoggerExt holds the stateless person-diff and position-change helpers that the
 * logger delegates to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Automation;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Security;
using Welletec.Pilot.Server.Journal;
using Welletec.Pilot.Server.Security;
using log4net;
using IAuthUser = Welletec.Pilot.DataClasses.IAuthUser;

namespace Welletec.Pilot.Server.ActionsLogger
{
    /// <summary>
    /// Stateless helpers used by UserActionLogger for person edits and vice-position changes;
    /// callers do the ignore-set check before calling them.
    /// </summary>
    internal static class LoggerExt
    {
        internal static DUserAction BuildPeopleChangeAction(string changedByIp, string changedByLogin, DateTime dateTimeUtc, INPerson old, INPerson @new,
            INPerson? changedByPerson, IDatabase database)
        {
            var changes = @new.GetPersonDiff(old);
            // An empty diff ends here before any backend or adapter is created.
            if (!changes.Any())
                return null;

            var action = new DUserAction
            {
                EventKind = EventKind.ChangePerson,
                ServerDateTime = dateTimeUtc,
                Ip = changedByIp,
                PersonId = changedByPerson?.Id ?? -1
            };

            var additional = new DPersonChangedAdditional
            {
                PersonId = @new.Id,
                ChangedBy = changedByLogin,
                PersonChangeData = { Capacity = changes.Count }
            };
            additional.PersonChangeData.AddRange(changes);
            action.SetAdditionalDataBounded(additional);

            // The backend is built for changedByPerson, which may be null here; the processors run
            // on behalf of that person.
            var processors = UserActionProcessorsAdapter.Create(new ModifierBackend(new DatabaseBackend(database, changedByPerson, new FileStorageHandler(database.FileArchive))), database.ServerExtensionManager);
            var processorAdditional = processors.ProcessPersonChanged(new PersonChangeContext(
                action.EventKind,
                dateTimeUtc,
                changedByLogin,
                changedByIp,
                @new.Id,
                changes));
            // With no processor text, PluginAdditional keeps its default value.
            if (processorAdditional.Any())
            {
                action.PluginAdditional = AuditText.Join(processorAdditional);
            }
            return action;
        }

        /// <summary>
        /// Builds the shared template for position-change entries; TryWriteVicesChangeActionAsync
        /// reuses one instance for every entry it writes.
        /// </summary>
        internal static DUserAction GetPositionChangeAction(string ipAddress, DateTime dateTimeUtc, int changedByPersonId)
        {
            return new DUserAction
            {
                EventKind = EventKind.ChangePosition,
                ServerDateTime = dateTimeUtc,
                Ip = ipAddress,
                PersonId = changedByPersonId,
            };
        }

        /// <summary>
        /// Runs the position processors for one person on one position, then stores the action with
        /// new position-change additional data. The action object is shared between calls, so both
        /// PluginAdditional and the additional data are overwritten on every call. Without the else
        /// branch, text from a previous person's entry would carry over into this one.
        /// </summary>
        internal static async Task WritePositionChangeActionAsync(string changedByIp, string changedByLogin, DUserAction action, DPersonOnPositionData data,
            UserActionProcessorsAdapter actionProcessorsAdapter, IJournalStorage storage,
            Action<DPositionChangeAdditional> fillAdditional)
        {
            var processorAdditional = actionProcessorsAdapter.ProcessPersonOnPosition(new PersonPositionChangedContext(
                action.EventKind,
                action.ServerDateTime,
                changedByLogin,
                changedByIp,
                data));

            if (processorAdditional.Any())
            {
                action.PluginAdditional = AuditText.Join(processorAdditional);
            }
            else
            {
                action.PluginAdditional = null;
            }

            var additional = new DPositionChangeAdditional()
            {
                PositionId = data.PositionId,
                AdminLogin = changedByLogin
            };

            // The caller's callback fills the person-specific fields before the data is attached,
            // so those fields are part of the stored entry.
            fillAdditional(additional);
            action.SetAdditionalDataBounded(additional);
            await storage.AddUserActionAsync(action);
        }

        /// <summary>
        /// Compares the union of VicePersons and PermanentVicePersons on the old and new unit, then
        /// writes one ChangePosition entry per added id, followed by one per removed id. Example:
        /// old {1,2} and new {2,3} give added {3} and removed {1}, so two entries are written. An
        /// id listed as both vice and permanent vice counts once because of Union. When old is
        /// null, every current vice person counts as added and none as removed.
        /// </summary>
        internal static async Task TryWriteVicesChangeActionAsync(string ipAddress, string changedByLogin, DateTime dateTime, INOrganisationUnit? old,
            INOrganisationUnit @new, INPerson changedByPerson, IDatabase database, IJournalStorage storage)
        {
            // changedByPerson is null-checked here, so a missing author becomes PersonId -1
            // instead of throwing.
            var changedByPersonId = changedByPerson?.Id ?? -1;
            var action = GetPositionChangeAction(ipAddress, dateTime, changedByPersonId);
           
            //add positions
            var addedVicePersons = (old != null ? @new.VicePersons.Union(@new.PermanentVicePersons).Except(old.VicePersons.Union(old.PermanentVicePersons)) : @new.VicePersons.Union(@new.PermanentVicePersons)).ToList();

            // One backend and one adapter serve every entry of this call, so they are not rebuilt
            // for each person.
            var positionChangeData = new ModifierBackend(new DatabaseBackend(database, changedByPerson, new FileStorageHandler(database.FileArchive)));
            var userActionProcessorAdapter = UserActionProcessorsAdapter.Create(positionChangeData, database.ServerExtensionManager);
            foreach (var addedVicePersonId in addedVicePersons)
            {
                var data = new DPersonOnPositionData
                {
                    PositionId = @new.Id,
                    VicePeople = new DVicePeopleData
                    {
                        Ids = { addedVicePersonId }
                    },
                };

                // The callback marks the entry as a vice addition for this id; PositionId and
                // AdminLogin come from WritePositionChangeActionAsync.
                await WritePositionChangeActionAsync(ipAddress, changedByLogin, action, data, userActionProcessorAdapter, storage, (additional)=>
                {
                    additional.PersonId = addedVicePersonId;
                    additional.IsVice = true;
                });
            }
            
            //remove positions
            var removedVicePersons = old == null ? Array.Empty<int>() : old.VicePersons.Union(old.PermanentVicePersons).Except(@new.VicePersons.Union(@new.PermanentVicePersons));

            // Removed ids are computed lazily and enumerated here, after every addition has been
            // written.
            foreach (var removedVicePersonId in removedVicePersons)
            {
                // IsRemoving is set both on the processor data and, in the callback, on the stored
                // additional data, so processors and the journal agree.
                var data = new DPersonOnPositionData
                {
                    PositionId = @new.Id,
                    IsRemoving = true,
                    VicePeople = new DVicePeopleData
                    {
                        Ids = { removedVicePersonId }
                    },
                };

                await WritePositionChangeActionAsync(ipAddress, changedByLogin, action, data, userActionProcessorAdapter, storage, (additional) =>
                {
                    additional.PersonId = removedVicePersonId;
                    additional.IsVice = true;
                    additional.IsRemoving = true;
                });
            }
        }

    }
    /// <summary>
    /// Writes audit entries to a journal storage passed on each call, and skips any event kind
    /// found in the ignore set.
    /// </summary>
    public class UserActionLogger : IUserActionLogger
    {
        private readonly IDatabase _database;
        /// <summary>
        /// Event kinds that are not written; a null set turns filtering off. The constructor keeps
        /// the reference it is given.
        /// </summary>
        private readonly HashSet<EventKind> _userActionsIgnoreLog;
        /// <summary>
        /// Used only to report slow processor runs in LogChangesAsync.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UserActionLogger));
        public UserActionLogger(IDatabase database, HashSet<EventKind> userActionsIgnoreLog)
        {
            _database = database;
            _userActionsIgnoreLog = userActionsIgnoreLog;
        }

        /// <summary>
        /// Stores license type, consumed count and session in the additional data. The processors
        /// receive type, session and person but not the count. person must be non-null because its
        /// Id and Login are read.
        /// </summary>
        public async Task LogLicenseConsumingAsync(string ipAddress, Guid sessionId, int licenseType, DateTime dateTimeUtc, int consumedCount, INPerson person, IJournalStorage storage)
        {
            if (_userActionsIgnoreLog != null && _userActionsIgnoreLog.Contains(EventKind.LicenseConsuming))
                return;
            var action = new DUserAction
            {
                EventKind = EventKind.LicenseConsuming,
                ServerDateTime = dateTimeUtc,
                PersonId = person.Id,
                Ip = ipAddress
            };
            action.SetAdditionalDataBounded(new DConsumedLicenseActionAdditional
            {
                LicenseType = licenseType,
                ConsumedCount = consumedCount,
                SessionId = sessionId
            });

            var processorsAdapter = UserActionProcessorsAdapter.Create(
                new ModifierBackend(new DatabaseBackend(_database, person, new FileStorageHandler(_database.FileArchive))),
                _database.ServerExtensionManager);
    
            string[] processorAdditional = processorsAdapter.ProcessLicense(new LicenseContext(
                action.EventKind,
                dateTimeUtc,
                person.Login,
                ipAddress,
                licenseType,
                sessionId,
                person.Id));

            // Processor text is attached only when at least one processor returned something.
            if (processorAdditional.Any())
            {
                action.PluginAdditional = AuditText.Join(processorAdditional);
            }

            await storage.AddUserActionAsync(action);
        }

        /// <summary>
        /// Same shape as LogLicenseConsumingAsync apart from the event kind; ConsumedCount is still
        /// recorded for a release.
        /// </summary>
        public async Task LogLicenseReleasingAsync(string ipAddress, Guid sessionId, int licenseType, DateTime dateTimeUtc, int consumedCount, INPerson person, IJournalStorage storage)
        {
            if (_userActionsIgnoreLog != null && _userActionsIgnoreLog.Contains(EventKind.LicenseReleasing))
                return;
            var action = new DUserAction
            {
                EventKind = EventKind.LicenseReleasing,
                ServerDateTime = dateTimeUtc,
                PersonId = person.Id,
                Ip = ipAddress
            };
            action.SetAdditionalDataBounded(new DConsumedLicenseActionAdditional
            {
                LicenseType = licenseType,
                ConsumedCount = consumedCount,
                SessionId = sessionId
            });

            var processorsAdapter = UserActionProcessorsAdapter.Create(
                new ModifierBackend(new DatabaseBackend(_database, person, new FileStorageHandler(_database.FileArchive))),
                _database.ServerExtensionManager);
   
            string[] processorAdditional = processorsAdapter.ProcessLicense(new LicenseContext(
                action.EventKind,
                dateTimeUtc,
                person.Login,
                ipAddress,
                licenseType,
                sessionId,
                person.Id));

            if (processorAdditional.Any())
            {
                action.PluginAdditional = AuditText.Join(processorAdditional);
            }

            await storage.AddUserActionAsync(action);
        }

        /// <summary>
        /// No authenticated person exists, so PersonId is left unset and the backend gets a null
        /// person. The address, exception message and login are cut with AuditText.Preview to their
        /// maximum lengths before storing. The processors receive the same shortened values
        /// (action.Ip, action.ErrorString), so journal and plugins see identical text.
        /// </summary>
        public async Task LogAuthenticationErrorAsync(string ipAddress, string login, Exception ex, DateTime dateTimeUtc, IJournalStorage storage)
        {
            if (_userActionsIgnoreLog != null && _userActionsIgnoreLog.Contains(EventKind.AuthenticationError))
                return;
            
            var action = new DUserAction
            {
                EventKind = EventKind.AuthenticationError,
                ServerDateTime = dateTimeUtc,
                Ip = AuditText.Preview(ipAddress, AuditText.MaxAddressLength),
                ErrorString = AuditText.Preview(ex.Message, AuditText.MaxErrorLength)
            };
            action.SetAdditionalDataBounded(new DAuthenticationErrorAdditional
            {
                Login = AuditText.Preview(login, AuditText.MaxLoginLength)
            });

            var processorsAdapter = UserActionProcessorsAdapter.Create(new ModifierBackend(new DatabaseBackend(_database, null, new FileStorageHandler(_database.FileArchive))), _database.ServerExtensionManager);
            string[] processorAdditional = processorsAdapter.ProcessAuthentication(new AuthenticationContext(
                action.EventKind,
                dateTimeUtc,
                AuditText.Preview(login, AuditText.MaxLoginLength),
                action.Ip,
                action.ErrorString));

            if (processorAdditional.Any())
            {
                action.PluginAdditional = AuditText.Join(processorAdditional);
            }

            await storage.AddUserActionAsync(action);
        }

        /// <summary>
        /// Writes one entry per deletion result, each with that result's ObjectId and deleted
        /// count. The ignore check runs once before the loop, and an empty sequence writes nothing.
        /// A new adapter is created for every result.
        /// </summary>
        public async Task LogSnapshotsDeletionAsync(string ipAddress, DateTime dateTimeUtc, IEnumerable<SnapshotsDeletionResult> snapshotsDeletionResults, INPerson person, IJournalStorage storage)
        {
            if (_userActionsIgnoreLog != null && _userActionsIgnoreLog.Contains(EventKind.SnapshotsDeletion))
                return;

            foreach (var snapshotsDeletionResult in snapshotsDeletionResults)
            {
                var action = new DUserAction
                {
                    EventKind = EventKind.SnapshotsDeletion,
                    ServerDateTime = dateTimeUtc,
                    PersonId = person.Id,
                    Ip = ipAddress,
                    ObjectId = snapshotsDeletionResult.ObjectId
                };
                action.SetAdditionalDataBounded(new DSnapshotsDeletionAdditional
                {
                    DeletedSnapshotsCount = snapshotsDeletionResult.DeletedSnapshotsCount
                });

                var processorsAdapter = UserActionProcessorsAdapter.Create(new ModifierBackend(new DatabaseBackend(_database, person, new FileStorageHandler(_database.FileArchive))), _database.ServerExtensionManager);
                string[] processorAdditional = processorsAdapter.ProcessSnapshotsDeletion(new SnapshotContext(
                    action.EventKind,
                    dateTimeUtc,
                    person.Login,
                    ipAddress,
                    snapshotsDeletionResult.ObjectId,
                    snapshotsDeletionResult.DeletedSnapshotsCount));

                if (processorAdditional.Any())
                {
                    action.PluginAdditional = AuditText.Join(processorAdditional);
                }

                await storage.AddUserActionAsync(action);
            }
        }

        /// <summary>
        /// Filters on ChangePosition because the helper writes only ChangePosition entries.
        /// changedByPerson.Login is read here, so this path needs a non-null author even though the
        /// helper itself tolerates null.
        /// </summary>
        public async Task LogOrgUnitChangeAsync(string ipAddress, DateTime dateTimeUtc, INOrganisationUnit old, INOrganisationUnit @new, INPerson changedByPerson, IJournalStorage storage)
        {
            if (_userActionsIgnoreLog != null && _userActionsIgnoreLog.Contains(EventKind.ChangePosition))
                return;
            await LoggerExt.TryWriteVicesChangeActionAsync(ipAddress, changedByPerson.Login, dateTimeUtc, old, @new, changedByPerson, _database, storage);
        }

       
        /// <summary>
        /// The stored action takes its type id from obj.TypeId, while the processors are given
        /// type.Id; the title is computed from type for both.
        /// </summary>
        public async Task LogFileReadAsync(string ipAddress, Guid fileId, DateTime dateTimeUtc, INObject obj, INType type, INPerson person, IJournalStorage storage)
        {
            if (_userActionsIgnoreLog != null && _userActionsIgnoreLog.Contains(EventKind.FileRead))
                return;
            var action = new DUserAction
            {
                EventKind = EventKind.FileRead,
                ServerDateTime = dateTimeUtc,
                PersonId = person.Id,
                Ip = ipAddress,
                ObjectId = obj.Id,
                ObjectTitle = obj.GetTitle(type),
                ObjectTypeId = obj.TypeId
            };
            action.SetAdditionalDataBounded(new DFileReadAdditional
            {
                FileId = fileId
            });

            var processorsAdapter = UserActionProcessorsAdapter.Create(new ModifierBackend(new DatabaseBackend(_database, person, new FileStorageHandler(_database.FileArchive))), _database.ServerExtensionManager);
            string[] processorAdditional = processorsAdapter.ProcessFileRead(new FileContext(
                action.EventKind,
                dateTimeUtc,
                person.Login,
                ipAddress,
                obj.GetTitle(type),
                type.Id,
                fileId,
                person.Id,
                obj.Id));

            if (processorAdditional.Any())
            {
                action.PluginAdditional = AuditText.Join(processorAdditional);
            }
            await storage.AddUserActionAsync(action);
        }

        /// <summary>
        /// Parses the raw changes with the types cache into per-element entries and writes one
        /// action per entry, all sharing the changeset identity. When exception is non-null, every
        /// entry is logged as Error, and the ignore check applies to Error rather than to the
        /// entry's own kind. Each processor call still receives the entry's real type and the full
        /// list of raw changes.
        /// </summary>
        public async Task LogChangesAsync(string ipAddress, Guid identity, DateTime dateTimeUtc, IEnumerable<INChange> changes, INPerson person, Exception? exception, IJournalStorage storage)
        {
            // The changes are enumerated once; the same list feeds the parser and every processor
            // context.
            var nChanges = changes.ToList();
            var parser = new ChangeParser(_database.MetadataStorage.TypesCache);
            var changesWithAttributes = parser.Parse(nChanges);
            foreach (var change in changesWithAttributes)
            {
                // Example: an AttributeChanging entry logged with an exception becomes Error, so
                // it is skipped only if Error is ignored. It also gets no attribute additional
                // data below.
                var eventKind = exception != null ? EventKind.Error : change.Type;
                if (_userActionsIgnoreLog != null && _userActionsIgnoreLog.Contains(eventKind))
                    continue;

                var action = new DUserAction
                {
                    EventKind = eventKind,
                    ServerDateTime = dateTimeUtc,
                    ChangesetId = identity,
                    PersonId = person.Id,
                    ObjectId = change.ElementId,
                    Ip = ipAddress,
                    ObjectTitle = change.ElementTitle,
                    ObjectTypeId = change.ElementTypeId,
                    ErrorString = AuditText.Preview(exception?.ToString(), AuditText.MaxErrorLength)
                };

                var processorsAdapter = UserActionProcessorsAdapter.Create(new ModifierBackend(new DatabaseBackend(_database, person, new FileStorageHandler(_database.FileArchive))), _database.ServerExtensionManager);
                // The timing covers only the processor call for this entry.
                var stopwatch = Stopwatch.StartNew();
                string[] processorAdditional = processorsAdapter.ProcessChanges(new ChangesetContext(
                    change.Type,
                    dateTimeUtc,
                    person.Login,
                    ipAddress,
                    change.ElementId,
                    nChanges,
                    AuditText.Preview(exception?.ToString(), AuditText.MaxErrorLength)));
                var elapsed = stopwatch.Elapsed;
                // Runs longer than five seconds are logged at Info with the changeset identity and
                // change count.
                if (elapsed > TimeSpan.FromSeconds(5))
                {
                    Logger.Info($"IUserActionAppender's changeset {identity} with {nChanges.Count} changes processing took {elapsed}");
                }

                // Additional data depends on the event kind: one of four typed payloads, or none
                // for any other kind, including Error.
                if (action.EventKind == EventKind.AccessChanging || action.EventKind == EventKind.FolderAccessChanging)
                    action.SetAdditionalDataBounded(change.DAccessChangingActionAdditional);

                if (action.EventKind == EventKind.TaskStatusChanging)
                    action.SetAdditionalDataBounded(change.TaskStatusChangingAdditional);

                if (action.EventKind == EventKind.AttributeChanging)
                    action.SetAdditionalDataBounded(change.AttributeChangingAdditional);
                
                if (action.EventKind == EventKind.SecretStatusChanging)
                    action.SetAdditionalDataBounded(change.SecretStatusChangingAdditional);

                if (processorAdditional.Any())
                {
                    action.PluginAdditional = AuditText.Join(processorAdditional);
                }

                await storage.AddUserActionAsync(action);
            }
        }
        /// <summary>
        /// Delegates the diff to BuildPeopleChangeAction and writes nothing when the person did not
        /// change.
        /// </summary>
        public async Task LogPersonChangeAsync(string ipAddress, DateTime dateTimeUtc, INPerson old, INPerson @new, INPerson changedByPerson, IJournalStorage storage)
        {
            if (_userActionsIgnoreLog != null && _userActionsIgnoreLog.Contains(EventKind.ChangePerson))
                return;
         
            var action = LoggerExt.BuildPeopleChangeAction(ipAddress, changedByPerson.Login, dateTimeUtc, old, @new, changedByPerson, _database);
            if (action == null)
            {
                return;
            }
            await storage.AddUserActionAsync(action);
        }
    }
}
