/*
 * Builds and writes journal entries for edits to a person and to the vice lists of an organisation
 * unit. Each path creates a DUserAction, lets server extension processors add text through a
 * UserActionProcessorsAdapter built over a DatabaseBackend, joins that text into PluginAdditional
 * and attaches kind-specific additional data. The person path only returns the action for the
 * caller to store. The vice path works out which vice ids were added and removed between the old
 * and new unit, and writes one entry per id through WritePositionChangeActionAsync, reusing one
 * action object and one adapter for all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Automation;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Security;
using Welletec.Pilot.Server.Journal;
using Welletec.Pilot.Server.Security;

namespace Welletec.Pilot.Server.ActionsLogger
{
    internal static class LoggerExt
    {
        // Constructs (but does NOT persist) the PersonChange user action for the given person update.
        // Returns null when nothing changed, so no journal entry is created for no-op updates.
        internal static DUserAction BuildPeopleChangeAction(string changedByIp, string changedByLogin, DateTime dateTimeUtc, INPerson old, INPerson @new, INPerson changedByPerson, IDatabase database)
        {
            // The diff is taken from the new person against the old; an empty result ends the
            // method before any processor runs, so extensions see no event for an unchanged
            // person.
            var changes = @new.GetPersonDiff(old);
            if (!changes.Any())
                return null;

            // The action's PersonId is the person who made the change (-1 when none is given),
            // while the additional data below carries the id of the person who was changed.
            var action = new DUserAction
            {
                EventKind = EventKind.PersonChanged,
                ServerDateTime = dateTimeUtc,
                Ip = changedByIp,
                PersonId = changedByPerson?.Id ?? -1
            };

            // Capacity is preset to the number of changes, so the AddRange that follows fills the
            // list without regrowing it.
            var personChangedAdditional = new DPersonChangedAdditional
            {
                PersonId = @new.Id,
                ChangedBy = changedByLogin,
                PersonChangeData = { Capacity = changes.Count }
            };
            personChangedAdditional.PersonChangeData.AddRange(changes);
            action.SetAdditionalDataBounded(personChangedAdditional);

            // A fresh backend and adapter are built per call and scoped to changedByPerson, so
            // processors run with that person as the actor.
            var backend = new DatabaseBackend(database, changedByPerson, new FileStorageHandler(database.FileArchive));
            var mainFlowContext = new ModifierBackend(backend);
            var actionProcessorsAdapter = UserActionProcessorsAdapter.Create(mainFlowContext, database.ServerExtensionManager);
            var pluginAdditional = actionProcessorsAdapter.ProcessPersonChanged(new PersonChangeContext(
                action.EventKind, dateTimeUtc, changedByLogin, changedByIp, @new.Id, changes));
            if (pluginAdditional.Any())
                action.PluginAdditional = AuditText.Join(pluginAdditional);
            return action;
        }
        /// <summary>
        /// Creates a bare ViceChanged action with no additional data;
        /// WritePositionChangeActionAsync attaches that later.
        /// </summary>
        internal static DUserAction GetPositionChangeAction(string ipAddress, DateTime dateTimeUtc, int changedByPersonId)
        {
            return new DUserAction {EventKind = EventKind.ViceChanged, ServerDateTime = dateTimeUtc, Ip = ipAddress, PersonId = changedByPersonId};
        }
        internal static async Task WritePositionChangeActionAsync(
            string changedByIp, 
            string changedByLogin, 
            DUserAction action, 
            DPersonOnPositionData data,
            UserActionProcessorsAdapter actionProcessorsAdapter,
            IJournalStorage storage,
            Action<DPositionChangeAdditional> fillAdditional)
        {
            var pluginAdditional = actionProcessorsAdapter.ProcessPersonOnPosition(new PersonPositionChangedContext(
                action.EventKind, action.ServerDateTime, changedByLogin, changedByIp, data));
            // The else branch clears the field because TryWriteVicesChangeActionAsync passes the
            // same action object for every vice id, so text from an earlier entry would otherwise
            // carry over.
            if (pluginAdditional.Any())
                action.PluginAdditional = AuditText.Join(pluginAdditional);
            else
                action.PluginAdditional = null;

            // The base fields are set before fillAdditional, so the callback adds the
            // person-specific fields on top; the result is attached and only then stored.
            var additional = new DPositionChangeAdditional{PositionId = data.PositionId, AdminLogin = changedByLogin};
            fillAdditional(additional);
            action.SetAdditionalDataBounded(additional);
            await storage.AddUserActionAsync(action);
        }
        internal static async Task TryWriteVicesChangeActionAsync(
            string ipAddress,
            string changedByLogin,
            DateTime dateTime,
            INOrganisationUnit old,
            INOrganisationUnit @new,
            INPerson changedByPerson,
            IDatabase database,
            IJournalStorage storage)
        {
            // A null changedByPerson is accepted here and recorded as -1.
            var changedByPersonId = changedByPerson?.Id ?? -1;
            var action = GetPositionChangeAction(ipAddress, dateTime, changedByPersonId);

            // Vice and permanent vice ids are merged per side, then the old set is subtracted;
            // Union and Except both drop duplicates. Example: old vices {1,2} with permanent {3},
            // new vices {2,4} with permanent {3}: added is {2,4,3} minus {1,2,3} = {4}. With no
            // old unit every current id counts as added.
            var addedVicePersons = old != null
                ? @new.VicePersons.Union(@new.PermanentVicePersons).Except(old.VicePersons.Union(old.PermanentVicePersons))
                : @new.VicePersons.Union(@new.PermanentVicePersons);

            // One backend and adapter serve every entry written below.
            var backend = new DatabaseBackend(database, changedByPerson, new FileStorageHandler(database.FileArchive));
            var modifierBackend = new ModifierBackend(backend);
            var userActionProcessorAdapter = UserActionProcessorsAdapter.Create(modifierBackend, database.ServerExtensionManager);

            foreach (var addedVicePersonId in addedVicePersons)
            {
                // Each id gets position data holding only that id, so processors see one person
                // per event.
                var positionData = new DPersonOnPositionData
                {
                    PositionId = @new.Id,
                    VicePeople = new DVicePeopleData
                    {
                        Ids = { addedVicePersonId }
                    }
                };

                await WritePositionChangeActionAsync(ipAddress, changedByLogin, action, positionData,
                    userActionProcessorAdapter, storage, a => {
                        a.PersonId = addedVicePersonId;
                        a.IsVice = true;
                    }
                );
            }

            // Same merge in the other direction: with the example above, removed is {1,2,3} minus
            // {2,4,3} = {1}. Without an old unit nothing counts as removed.
            var removedVicePersons = old != null 
                ? old.VicePersons.Union(old.PermanentVicePersons).Except(@new.VicePersons.Union(@new.PermanentVicePersons)) 
                : Array.Empty<int>();

            foreach (var removedVicePersonId in removedVicePersons)
            {
                // Removal entries set IsRemoving both in the position data given to processors and
                // in the stored additional data.
                var positionData = new DPersonOnPositionData
                {
                    PositionId = @new.Id,
                    VicePeople = new DVicePeopleData
                    {
                        Ids = { removedVicePersonId }
                    },
                    IsRemoving = true
                };

                await WritePositionChangeActionAsync(ipAddress, changedByLogin, action, positionData,
                    userActionProcessorAdapter, storage, a => {
                        a.PersonId = removedVicePersonId;
                        a.IsVice = true;
                        a.IsRemoving = true;
                    }
                );
            }
        }

    }
}
