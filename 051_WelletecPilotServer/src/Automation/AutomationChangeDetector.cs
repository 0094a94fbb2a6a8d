/*
 * Runs the database's automation event handler over a set of changes. The changes are wrapped both
 * as event args and as a ProvideChanges source. Reads go through a ConcurrentDatabaseBackend bound
 * to lastChange, so reading any object changed after that point throws
 * ConcurrentObjectChangeException instead of yielding newer data. The handler's AutomationResult
 * is returned as is.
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
    internal class AutomationChangeDetector
    {
        public async Task<AutomationResult> GetAutomationChangesAsync(Guid identity, IReadOnlyCollection<DChange> changes, IDatabase database, INPerson person, long lastChange)
        {
            var args = new ChangesetAutomationEventArgs(changes);
            var backend = new ConcurrentDatabaseBackend(database, person, new FileStorageHandler(database.FileArchive), lastChange);
            var provideChanges = new ProvideChanges(changes);
            var modifierBackend = new ModifierBackend(backend);

            var result = database.AutomationEventHandler.HandleAsync(identity, args, modifierBackend, provideChanges);
            return await result;
        }
    }
}
