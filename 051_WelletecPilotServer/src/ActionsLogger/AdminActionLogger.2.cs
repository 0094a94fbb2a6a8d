/*
 * Writes administrator-made changes to the user-action journal: metadata edits, person edits and
 * organisation-unit (position) edits. Each public method first returns without writing if its
 * event kind is in the ignore set given to the constructor. Otherwise it builds one or more
 * DUserAction records and stores them through the IJournalStorage passed by the caller. Metadata
 * and org-unit attribute entries are built here, and server extensions can add messages to them
 * through a UserActionProcessorsAdapter. Person, position and vice entries are built by LoggerExt
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Automation;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Journal;
using Welletec.Pilot.Server.Core.Security;
using Welletec.Pilot.Server.Security;

namespace Welletec.Pilot.Server.ActionsLogger
{
    /// <summary>
    /// Keeps no per-call state besides the database and the ignore set, so one instance can serve
    /// any number of calls. A null ignore set means every event kind is logged.
    /// </summary>
    public class AdminActionLogger : IAdminActionLogger
    {
        private readonly IDatabase _database;
        private readonly HashSet<EventKind> _userActionsIgnoreLog;

        public AdminActionLogger(IDatabase database, HashSet<EventKind> userActionsIgnoreLog)
        {
            _database = database;
            _userActionsIgnoreLog = userActionsIgnoreLog;
        }

        /// <summary>
        /// Logs one MetadataChanged entry that stores the admin login in the bounded additional
        /// data. PersonId is -1, the same marker the org-unit code below uses for "no person".
        /// </summary>
        public async Task LogMetadataChangeAsync(string adminIpAddress, string adminLogin,
            DateTime dateTimeUtc, Core.IJournalStorage storage)
        {
            if (_userActionsIgnoreLog != null && _userActionsIgnoreLog.Contains(EventKind.MetadataChanged))
                return;

            var dAction = new DUserAction
            {
                EventKind = EventKind.MetadataChanged,
                ServerDateTime = dateTimeUtc,
                PersonId = -1,
                Ip = adminIpAddress
            };

            dAction.SetAdditionalDataBounded(new DMetadataChangedAdditional { AdminLogin = adminLogin });

            // A fresh backend and adapter are built on every call. The adapter runs the
            // extensions' metadata handlers, and any messages they return are joined into
            // PluginAdditional before the entry is stored.
            var databaseBackend = new DatabaseBackend(_database, null, new FileStorageHandler(_database.FileArchive));
            var adapter = UserActionProcessorsAdapter.Create(new ModifierBackend(databaseBackend), _database.ServerExtensionManager);

            var context = new MetadataContext(dAction.EventKind, dateTimeUtc, adminLogin, adminIpAddress);
            var pluginMessages = adapter.ProcessMetadataChanged(context);
            if (pluginMessages.Any())
                dAction.PluginAdditional = AuditText.Join(pluginMessages);

            await storage.AddUserActionAsync(dAction);
        }

        public async Task LogPersonChangeAsync(string adminIpAddress, string adminLogin, DateTime dateTimeUtc, INPerson old,
            INPerson @new, Core.IJournalStorage storage)
        {
            if (_userActionsIgnoreLog != null && _userActionsIgnoreLog.Contains(EventKind.PersonChanged))
                return;

            // The helper can return null, and then no entry is written.
            var dAction = LoggerExt.BuildPeopleChangeAction(adminIpAddress, adminLogin, dateTimeUtc, old, @new, null, _database);
            if (dAction == null)
                return;

            await storage.AddUserActionAsync(dAction);
        }

        public async Task LogOrgUnitChangeAsync(string adminIpAddress, string adminLogin, DateTime dateTimeUtc, INOrganisationUnit old, INOrganisationUnit @new, Core.IJournalStorage storage)
        {
            if (_userActionsIgnoreLog != null && _userActionsIgnoreLog.Contains(EventKind.PositionChanged))
                return;

            await LogOrgUnitAttrChangeAsync(adminIpAddress, adminLogin, dateTimeUtc, old, @new, storage);

            var action = LoggerExt.GetPositionChangeAction(adminIpAddress, dateTimeUtc, -1);
            var databaseBackend = new DatabaseBackend(_database, null, new FileStorageHandler(_database.FileArchive));
            var modifierBackend = new ModifierBackend(databaseBackend);
            var userActionProcessorAdapter = UserActionProcessorsAdapter.Create(modifierBackend, _database.ServerExtensionManager);

            // -1 marks an empty position, and a new unit counts as having had no person. Example:
            // old.Person 5 and new.Person 7 writes an entry for 7 and then a removal entry for 5.
            // Old 5 and new 5 writes neither.
            var oldPerson = old?.Person ?? -1;
            var newPerson = @new.Person;
            if (oldPerson != newPerson)
            {
                if (newPerson != -1)
                {
                    var changeData = new DPersonOnPositionData { PositionId = @new.Id, Person = newPerson };

                    await LoggerExt.WritePositionChangeActionAsync(adminIpAddress, adminLogin, action, changeData, userActionProcessorAdapter, storage, a =>
                    {
                        a.PersonId = newPerson;
                    });
                }

                if (oldPerson != -1)
                {
                    var changeData = new DPersonOnPositionData { PositionId = @new.Id, Person = oldPerson, IsRemoving = true };

                    await LoggerExt.WritePositionChangeActionAsync(adminIpAddress, adminLogin, action, changeData, userActionProcessorAdapter, storage, (a) =>
                    {
                        a.PersonId = oldPerson;
                        a.IsRemoving = true;
                    });
                }
            }

            // Except gives a distinct set difference. With old members {1, 2} and new {2, 3}, one
            // added entry is written for 3 and one removal entry for 1. For a new unit every
            // member counts as added and none as removed.
            var addedGroupPersonIds = old == null ? @new.GroupPersons : @new.GroupPersons.Except(old.GroupPersons);
            foreach (var addedGroupPersonId in addedGroupPersonIds)
            {
                var changeData = new DPersonOnPositionData
                {
                    PositionId = @new.Id,
                    GroupPeople = new DGroupPeopleData { Ids = { addedGroupPersonId } }
                };

                await LoggerExt.WritePositionChangeActionAsync(adminIpAddress, adminLogin, action, changeData, userActionProcessorAdapter, storage, a =>
                {
                    a.PersonId = addedGroupPersonId;
                });
            }

            var removedGroupPersonIds = old == null ? Array.Empty<int>() : old.GroupPersons.Except(@new.GroupPersons);
            foreach (var removedGroupPersonId in removedGroupPersonIds)
            {
                var changeData = new DPersonOnPositionData
                {
                    PositionId = @new.Id,
                    GroupPeople = new DGroupPeopleData { Ids = { removedGroupPersonId } },
                    IsRemoving = true
                };

                await LoggerExt.WritePositionChangeActionAsync(adminIpAddress, adminLogin, action, changeData, userActionProcessorAdapter, storage, a =>
                {
                    a.PersonId = removedGroupPersonId;
                    a.IsRemoving = true;
                });
            }

            // Runs after all person and group entries, so vice changes come last among the entries
            // of this call.
            await LoggerExt.TryWriteVicesChangeActionAsync(adminIpAddress, adminLogin, dateTimeUtc, old, @new, null, _database, storage);
        }

        /// <summary>
        /// Writes one entry listing every changed attribute, or nothing when
        /// GetOrganisationUnitAttrDiff returns an empty diff. Extensions see the same diff through
        /// OrgUnitChangeContext and may add messages to PluginAdditional.
        /// </summary>
        private async Task LogOrgUnitAttrChangeAsync(string adminIpAddress, string adminLogin, DateTime dateTime, INOrganisationUnit old, INOrganisationUnit @new, Core.IJournalStorage storage)
        {
            var diff = @new.GetOrganisationUnitAttrDiff(old);
            if (!diff.Any())
                return;

            var dAction = LoggerExt.GetPositionChangeAction(adminIpAddress, dateTime, -1);
            // The change list is presized to the diff count before AddRange fills it.
            var dAdditional = new DPositionChangeAdditional
            {
                PersonId = -1,
                PositionId = @new.Id,
                AdminLogin = adminLogin,
                OrgUnitChangeData = {Capacity = diff.Count }
            };
            dAdditional.OrgUnitChangeData.AddRange(diff);
            dAction.SetAdditionalDataBounded(dAdditional);

            var databaseBackend = new DatabaseBackend(_database, null, new FileStorageHandler(_database.FileArchive));
            var adapter = UserActionProcessorsAdapter.Create(new ModifierBackend(databaseBackend), _database.ServerExtensionManager);

            var context = new OrgUnitChangeContext(dAction.EventKind, dateTime, adminLogin, adminIpAddress, @new.Id, diff);
            var pluginMessages = adapter.ProcessOrgUnitChanged(context);
            if (pluginMessages.Any())
                dAction.PluginAdditional = AuditText.Join(pluginMessages);

            await storage.AddUserActionAsync(dAction);
        }
    }
}
