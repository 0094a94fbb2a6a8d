/*
 * Writes admin-made changes to metadata, persons and organisation units as user actions into a
 * journal storage passed in on each call. Each public method first checks the ignore set of event
 * kinds and returns without writing when its kind is in it. A null set means nothing is ignored.
 * Metadata and org-unit entries are built here and offered to server extension processors through
 * an adapter over a newly built database backend. Any text the processors return is joined into
 * the action's plugin field before the entry is stored. Person changes are built by a helper, and
 * a null result from it means nothing is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Automation;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Security;
using Welletec.Pilot.Server.Journal;
using Welletec.Pilot.Server.Security;

namespace Welletec.Pilot.Server.ActionsLogger
{
    public class AdminActionLogger : IAdminActionLogger
    {
        private readonly IDatabase _database;
        /// <summary>
        /// Event kinds that must not be journalled. This may be null, in which case every check
        /// below passes and no kind is skipped.
        /// </summary>
        private readonly HashSet<EventKind> _userActionsIgnoreLog;

        public AdminActionLogger(IDatabase database,
            HashSet<EventKind> userActionsIgnoreLog)
        {
            _database = database;
            _userActionsIgnoreLog = userActionsIgnoreLog;
        }

        public async Task LogMetadataChangeAsync(string adminIpAddress, string adminLogin, DateTime dateTimeUtc, IJournalStorage storage)
        {
            if (_userActionsIgnoreLog != null && _userActionsIgnoreLog.Contains(EventKind.MetadataChange))
                return;

            // PersonId -1 marks an action not tied to any person. The admin login goes into the
            // bounded additional data instead of onto the action itself.
            var action = new DUserAction
            {
                EventKind = EventKind.MetadataChange,
                ServerDateTime = dateTimeUtc,
                PersonId = -1,
                Ip = adminIpAddress,
            };
            action.SetAdditionalDataBounded(new DMetadataChangedAdditional { AdminLogin = adminLogin });

            // The backend, modifier and processor adapter are built again on every call. None of
            // them is kept in a field between calls.
            var backend = new DatabaseBackend(_database, default, new FileStorageHandler(_database.FileArchive));
            var modifierBackend = new DataModifier.ModifierBackend(backend);
            var userActionProcessorAdapter = UserActionProcessorsAdapter.Create(modifierBackend, _database.ServerExtensionManager);
            var pluginAdditional = userActionProcessorAdapter.ProcessMetadataChanged(
                new MetadataContext(action.EventKind, dateTimeUtc, adminLogin, adminIpAddress));
            // Plugin text is set only when at least one processor returned something, so the field
            // stays unset otherwise.
            if (pluginAdditional.Any())
                action.PluginAdditional = AuditText.Join(pluginAdditional);
            await storage.AddUserActionAsync(action);
        }

        public async Task LogPersonChangeAsync(string adminIpAddress, string adminLogin, DateTime dateTimeUtc, INPerson old, INPerson @new, IJournalStorage storage)
        {
            if (_userActionsIgnoreLog != null && _userActionsIgnoreLog.Contains(EventKind.PersonalChange))
                return;

            // The helper compares the old and new person. A null result means there is nothing to
            // log, so no entry is written.
            var action = LoggerExt.BuildPeopleChangeAction(adminIpAddress, adminLogin, dateTimeUtc, old, @new, default, _database);
            if (action is null) return;

            await storage.AddUserActionAsync(action);
        }

        public async Task LogOrgUnitChangeAsync(string adminIpAddress, string adminLogin, DateTime dateTimeUtc, INOrganisationUnit old, INOrganisationUnit @new, IJournalStorage storage)
        {
            // This one PositionChange kind gates everything below: attribute diffs, person
            // assignment, group membership and the final vices write.
            if (_userActionsIgnoreLog is not null && _userActionsIgnoreLog.Contains(EventKind.PositionChange))
                return;

            // Attribute differences are written first, as their own entry, before any position
            // entries.
            await LogOrgUnitAttrChangeAsync(adminIpAddress, adminLogin, dateTimeUtc, old, @new, storage);

            // One template action is passed to every write below. Each write adds a callback that
            // sets PersonId, and also IsRemoving for removals.
            var action = LoggerExt.GetPositionChangeAction(adminIpAddress, dateTimeUtc, -1);
            var backend = new DatabaseBackend(_database, default, new FileStorageHandler(_database.FileArchive));
            var modifierBackend = new DataModifier.ModifierBackend(backend);
            var userActionProcessorAdapter = UserActionProcessorsAdapter.Create(modifierBackend, _database.ServerExtensionManager);

            // A null old unit counts as an empty position (-1), so creating a unit with a person
            // logs one assignment. Example: old person 5 and new person 7 writes an assignment for
            // 7, then a removal for 5. Old 5 and new -1 writes only the removal.
            int oldPerson = old?.Person ?? -1;
            int newPerson = @new.Person;
            if (oldPerson != newPerson)
            {
                if (newPerson != -1)
                {
                    var positionData = new DPersonOnPositionData
                    {
                        PositionId = @new.Id,
                        Person = newPerson,
                    };
                    await LoggerExt.WritePositionChangeActionAsync(adminIpAddress, adminLogin, action, positionData, userActionProcessorAdapter, storage, a => a.PersonId = newPerson);
                }
                if (oldPerson != -1)
                {
                    var positionData = new DPersonOnPositionData
                    {
                        PositionId = @new.Id,
                        Person = oldPerson,
                        IsRemoving = true,
                    };
                    await LoggerExt.WritePositionChangeActionAsync(adminIpAddress, adminLogin, action, positionData, userActionProcessorAdapter, storage, a => {
                        a.PersonId = oldPerson;
                        a.IsRemoving = true;
                    });
                }
            }

            // These are set differences, one entry per member. Example: old {1,2} and new {2,3}
            // logs 3 as added and 1 as removed. A new unit whose old value is null logs every
            // group member as added and none as removed.
            var addedGroupPersons = old is null ? @new.GroupPersons : @new.GroupPersons.Except(old.GroupPersons);
            foreach (var addedGroupPersonId in addedGroupPersons)
            {
                var positionData = new DPersonOnPositionData
                {
                    PositionId = @new.Id,
                    GroupPeople = new DGroupPeopleData { Ids = { addedGroupPersonId } },
                };
                await LoggerExt.WritePositionChangeActionAsync(adminIpAddress, adminLogin, action, positionData, userActionProcessorAdapter, storage, a => {
                    a.PersonId = addedGroupPersonId;
                });
            }

            var removedGroupPersons = old is null ? Array.Empty<int>() : old.GroupPersons.Except(@new.GroupPersons);
            foreach(var removedGroupPersonId in removedGroupPersons)
            {
                var positionData = new DPersonOnPositionData
                {
                    PositionId = @new.Id,
                    GroupPeople = new DGroupPeopleData { Ids = { removedGroupPersonId } },
                    IsRemoving = true,
                };
                await LoggerExt.WritePositionChangeActionAsync(adminIpAddress, adminLogin, action, positionData, userActionProcessorAdapter, storage, a => {
                    a.PersonId = removedGroupPersonId;
                    a.IsRemoving = true;
                });
            }
            // Vices changes are written last, after all person and group entries.
            await LoggerExt.TryWriteVicesChangeActionAsync(adminIpAddress, adminLogin, dateTimeUtc, old, @new, default, _database, storage);
        }

        /// <summary>
        /// Writes one entry only when GetOrganisationUnitAttrDiff reports at least one difference.
        /// The same diff list is copied into the additional data, with its capacity preset to the
        /// count, and is also passed to the extension processors.
        /// </summary>
        private async Task LogOrgUnitAttrChangeAsync(string adminIpAddress, string adminLogin, DateTime dateTime, INOrganisationUnit old, INOrganisationUnit @new, IJournalStorage storage)
        {
            var changeData = DPersonExtensions.GetOrganisationUnitAttrDiff(@new, old);
            if (!changeData.Any()) return;

            var action = LoggerExt.GetPositionChangeAction(adminIpAddress, dateTime, -1);
            var additional = new DPositionChangeAdditional
            {
                PersonId = -1,
                PositionId = @new.Id,
                AdminLogin = adminLogin,
                OrgUnitChangeData = { Capacity = changeData.Count },
            };
            additional.OrgUnitChangeData.AddRange(changeData);
            action.SetAdditionalDataBounded(additional);

            var backend = new DatabaseBackend(_database, default, new FileStorageHandler(_database.FileArchive));
            var modifierBackend = new DataModifier.ModifierBackend(backend);
            var userActionProcessorAdapter = UserActionProcessorsAdapter.Create(modifierBackend, _database.ServerExtensionManager);
            var pluginAdditional = userActionProcessorAdapter.ProcessOrgUnitChanged(
                new OrgUnitChangeContext(action.EventKind, dateTime, adminLogin, adminIpAddress, @new.Id, changeData));
            if (pluginAdditional.Any())
                action.PluginAdditional = AuditText.Join(pluginAdditional);
            await storage.AddUserActionAsync(action);
        }
    }
}
