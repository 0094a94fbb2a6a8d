/*
 * Runs the database's automation event handler over a set of changes. The changes are passed as
 * event args and as a change provider, alongside a modifier backend whose object reads reject
 * anything newer than lastChange.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Automation;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Automation
{
    class AutomationChangeDetector
    {
        public async Task<AutomationResult> GetAutomationChangesAsync(Guid identity,
            IReadOnlyCollection<DChange> changes,
            IDatabase database,
            INPerson person,
            long lastChange)
        {
            var eventArgs = new ChangesetAutomationEventArgs(changes);
            // The backend acts as the given person and uses the database file archive for file
            // storage.
            var backend = new ConcurrentDatabaseBackend(database, person, new FileStorageHandler(database.FileArchive), lastChange);
            var chanegProvider = new ProvideChanges(changes);
            var modifierBackend = new ModifierBackend(backend);
            return await database.AutomationEventHandler.HandleAsync(identity, eventArgs, modifierBackend, chanegProvider);
        }
    }
}
