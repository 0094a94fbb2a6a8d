/*
 * Writes journal entries for user activity: license use and release, failed logins, snapshot
 * deletions, vice changes, file reads, changesets and person edits. Every method except
 * LogChangesAsync returns at once when its event kind is in the ignore set; LogChangesAsync checks
 * per entry instead. A method then fills a DUserAction and its additional data, builds a
 * DatabaseBackend, ModifierBackend and UserActionProcessorsAdapter so server extensions can
 * process a matching context, joins any text they return into PluginAdditional, and stores the
 * entry with the IJournalStorage the caller passes in. Vice and person edits are delegated to
 * LoggerExt.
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
using INType = Welletec.Pilot.DataClasses.INType;
using INObject = Welletec.Pilot.DataClasses.INObject;
using INChange = Welletec.Pilot.DataClasses.INChange;

namespace Welletec.Pilot.Server.ActionsLogger
{
    public class UserActionLogger : IUserActionLogger
    {
        /// <summary>
        /// Used only to report slow extension processing in LogChangesAsync.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UserActionLogger));
        private readonly IDatabase _database;
        /// <summary>
        /// Event kinds in this set are not written; a null set means no filtering. The set given to
        /// the constructor is kept as is, not copied.
        /// </summary>
        private readonly HashSet<EventKind> _userActionsIgnoreLog;

        public UserActionLogger(IDatabase database, 
                                HashSet<EventKind> userActionsIgnoreLog)
        {
            _database = database;
            _userActionsIgnoreLog = userActionsIgnoreLog;
        }

        /// <summary>
        /// person is dereferenced for its id and login, so it must not be null. consumedCount goes
        /// into the stored additional data but is not part of the LicenseContext handed to
        /// processors.
        /// </summary>
        public async Task LogLicenseConsumingAsync(string ipAddress, 
                                                   Guid sessionId, 
                                                   int licenseType, 
                                                   DateTime dateTimeUtc, 
                                                   int consumedCount,
                                                   INPerson person,
                                                   IJournalStorage storage)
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


            var backend = new DatabaseBackend(_database, person, new FileStorageHandler(_database.FileArchive));
            var modifierBackend = new ModifierBackend(backend);
            var userActionProcessorAdapter = UserActionProcessorsAdapter.Create(modifierBackend, _database.ServerExtensionManager);
            var pluginAdditional = userActionProcessorAdapter.ProcessLicense(new LicenseContext(
                action.EventKind, dateTimeUtc, person.Login, ipAddress, licenseType, sessionId, person.Id));
            if (pluginAdditional.Any())
                action.PluginAdditional = AuditText.Join(pluginAdditional);
            await storage.AddUserActionAsync(action);
        }

        /// <summary>
        /// Same steps as LogLicenseConsumingAsync; only the event kind differs.
        /// </summary>
        public async Task LogLicenseReleasingAsync(string ipAddress, 
                                                   Guid sessionId, 
                                                   int licenseType, 
                                                   DateTime dateTimeUtc, 
                                                   int consumedCount,
                                                   INPerson person,
                                                   IJournalStorage storage)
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

            var backend = new DatabaseBackend(_database, person, new FileStorageHandler(_database.FileArchive));
            var modifierBackend = new ModifierBackend(backend);
            var userActionProcessorAdapter = UserActionProcessorsAdapter.Create(modifierBackend, _database.ServerExtensionManager);
            var pluginAdditional = userActionProcessorAdapter.ProcessLicense(new LicenseContext(
                action.EventKind, dateTimeUtc, person.Login, ipAddress, licenseType, sessionId, person.Id));
            if (pluginAdditional.Any())
                action.PluginAdditional = AuditText.Join(pluginAdditional);
            await storage.AddUserActionAsync(action);
        }

        /// <summary>
        /// No person is known for a failed login, so the action has no PersonId and the backend is
        /// built with a null person. The address, the exception message and the login are each cut
        /// with AuditText.Preview to their own maximum length.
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

            var backend = new DatabaseBackend(_database, null, new FileStorageHandler(_database.FileArchive));
            var modifierBackend = new ModifierBackend(backend);
            var userActionProcessorAdapter = UserActionProcessorsAdapter.Create(modifierBackend, _database.ServerExtensionManager);
            // The context reuses the already shortened address and error from the action, so
            // extensions see the same text that is stored.
            var pluginAdditional = userActionProcessorAdapter.ProcessAuthentication(new AuthenticationContext(
                action.EventKind, dateTimeUtc, AuditText.Preview(login, AuditText.MaxLoginLength), action.Ip, action.ErrorString));
            if (pluginAdditional.Any())
                action.PluginAdditional = AuditText.Join(pluginAdditional);
            await storage.AddUserActionAsync(action);
        }

        /// <summary>
        /// One entry is written per deletion result, each with its object id and deleted count; an
        /// empty sequence writes nothing.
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
                    ObjectId = snapshotsDeletionResult.ObjectId,
                };

                action.SetAdditionalDataBounded(new DSnapshotsDeletionAdditional
                {
                    DeletedSnapshotsCount = snapshotsDeletionResult.DeletedSnapshotsCount
                });

                // Backend and adapter are rebuilt for every result, and each write is awaited
                // before the next result is handled.
                var backend = new DatabaseBackend(_database, person, new FileStorageHandler(_database.FileArchive));
                var modifierBackend = new ModifierBackend(backend);
                var userActionProcessorAdapter = UserActionProcessorsAdapter.Create(modifierBackend, _database.ServerExtensionManager);
                var pluginAdditional = userActionProcessorAdapter.ProcessSnapshotsDeletion(new SnapshotContext(
                    action.EventKind, dateTimeUtc, person.Login, ipAddress,
                    snapshotsDeletionResult.ObjectId, snapshotsDeletionResult.DeletedSnapshotsCount));
                if (pluginAdditional.Any())
                    action.PluginAdditional = AuditText.Join(pluginAdditional);
                await storage.AddUserActionAsync(action);
            }
        }

        public async Task LogOrgUnitChangeAsync(string ipAddress, DateTime dateTimeUtc, INOrganisationUnit old, INOrganisationUnit @new, INPerson changedByPerson, IJournalStorage storage)
        {
            // This checks ViceChanged, the kind that the vice entries are written with.
            if (_userActionsIgnoreLog != null && _userActionsIgnoreLog.Contains(EventKind.ViceChanged))
                return;

            // changedByPerson.Login is read here, so this path needs a non-null person even though
            // LoggerExt accepts a null one.
            await LoggerExt.TryWriteVicesChangeActionAsync(ipAddress, changedByPerson.Login, dateTimeUtc, old, @new, changedByPerson, _database, storage);
        }

        /// <summary>
        /// The stored action takes its type id from obj.TypeId while the processor context gets
        /// type.Id; the title is computed from obj and type for both.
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
                FileId = fileId,
            });

            var backend = new DatabaseBackend(_database, person, new FileStorageHandler(_database.FileArchive));
            var modifierBackend = new ModifierBackend(backend);
            var userActionProcessorAdapter = UserActionProcessorsAdapter.Create(modifierBackend, _database.ServerExtensionManager);
            var pluginAdditional = userActionProcessorAdapter.ProcessFileRead(new FileContext(
                action.EventKind, dateTimeUtc, person.Login, ipAddress, obj.GetTitle(type), type.Id,
                fileId, person.Id, obj.Id));
            if (pluginAdditional.Any())
                action.PluginAdditional = AuditText.Join(pluginAdditional);
            await storage.AddUserActionAsync(action);
        }

        public async Task LogChangesAsync(string ipAddress, Guid identity, DateTime dateTimeUtc, IEnumerable<INChange> changes, INPerson person, Exception exception, IJournalStorage storage)
        {
            // The changes are materialised once because the parser and every processor context
            // below use the same list.
            var nChanges = changes.ToList();
            var parser = new ChangeParser(_database.MetadataStorage.TypesCache);
            // Each parsed attribute becomes at most one journal entry, carrying the kind, element
            // id, title and type the parser found.
            var changeAttributes = parser.Parse(nChanges);

            foreach (var changeAttribute in changeAttributes)
            {
                // A failed changeset turns every entry into UnsuccessfulChangeset, and the ignore
                // check below tests that kind, not the parsed one.
                var eventKind = exception == null ? changeAttribute.Type : EventKind.UnsuccessfulChangeset; // old EventKind.Error

                if (_userActionsIgnoreLog != null && _userActionsIgnoreLog.Contains(eventKind))
                    continue;

                var action = new DUserAction
                {
                    EventKind = eventKind,
                    ServerDateTime = dateTimeUtc,
                    ChangesetId = identity,
                    PersonId = person.Id,
                    ObjectId = changeAttribute.ElementId,
                    Ip = ipAddress,
                    ObjectTitle = changeAttribute.ElementTitle,
                    ObjectTypeId = changeAttribute.ElementTypeId,
                    ErrorString = AuditText.Preview(exception?.ToString(), AuditText.MaxErrorLength)
                };

                var backend = new DatabaseBackend(_database, person, new FileStorageHandler(_database.FileArchive));
                var modifierBackend = new ModifierBackend(backend);
                var userActionProcessorAdapter = UserActionProcessorsAdapter.Create(modifierBackend, _database.ServerExtensionManager);
                // The stopwatch times only the extension processing for this entry.
                var stopwatch = Stopwatch.StartNew();
                // The context still gets the parsed kind, changeAttribute.Type, even when the
                // stored kind is UnsuccessfulChangeset.
                var pluginAdditional = userActionProcessorAdapter.ProcessChanges(new ChangesetContext(
                    changeAttribute.Type, dateTimeUtc, person.Login, ipAddress, changeAttribute.ElementId,
                    nChanges, AuditText.Preview(exception?.ToString(), AuditText.MaxErrorLength)));
                var elapsed = stopwatch.Elapsed;
                // Runs over five seconds are logged at info level with the changeset id and change
                // count; the entry is still written.
                if (elapsed > TimeSpan.FromSeconds(5))
                {
                    Logger.Info($"IUserActionAppender's changeset {identity} with {nChanges.Count} changes processing took {elapsed}");
                }

                // Additional data is attached only for these four kinds. For a failed changeset
                // the kind is UnsuccessfulChangeset, so no branch matches and the entry has no
                // additional data.
                if (action.EventKind == EventKind.AccessChanging)
                {
                    action.SetAdditionalDataBounded(changeAttribute.DAccessChangingActionAdditional);
                }

                if (action.EventKind == EventKind.TaskStatusChanging)
                {
                    action.SetAdditionalDataBounded(changeAttribute.TaskStatusChangingAdditional);
                }

                if (action.EventKind == EventKind.AttributeChanging)
                {
                    action.SetAdditionalDataBounded(changeAttribute.AttributeChangingAdditional);
                }

                if (action.EventKind == EventKind.SecretStatusChanging)
                {
                    action.SetAdditionalDataBounded(changeAttribute.SecretStatusChangingAdditional);
                }

                if (pluginAdditional.Any())
                    action.PluginAdditional = AuditText.Join(pluginAdditional);
                await storage.AddUserActionAsync(action);
            }
        }

        public async Task LogPersonChangeAsync(string ipAddress, DateTime dateTimeUtc, INPerson old, INPerson @new, INPerson changedByPerson, IJournalStorage storage)
        {
            if (_userActionsIgnoreLog != null && _userActionsIgnoreLog.Contains(EventKind.PersonChanged))
                return;

            // A null result means old and new do not differ; then nothing is stored and no
            // processor has run.
            var action = LoggerExt.BuildPeopleChangeAction(ipAddress, changedByPerson.Login, dateTimeUtc, old, @new, changedByPerson, _database);
            if (action == null)
                return;
            await storage.AddUserActionAsync(action);
        }
    }
}
