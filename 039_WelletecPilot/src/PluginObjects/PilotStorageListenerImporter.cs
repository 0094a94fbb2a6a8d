/*
 * Collects every IPilotStorageListener export without wrapping it, and OnImportsSatisfied turns
 * the sequence into a list.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    class PilotStorageListenerImporter : IPartDefinitionImporterMany<IPilotStorageListener>
    {
        public IEnumerable<IPilotStorageListener> GetImport()
        {
            return _listeners;
        }

        public void OnImportsSatisfied()
        {
            // The list gives every GetImport caller the same fixed items; if the field is null, it
            // stays null.
            _listeners = _listeners?.ToList();
        }

        [ImportMany(typeof(IPilotStorageListener))]
        private IEnumerable<IPilotStorageListener> _listeners = Enumerable.Empty<IPilotStorageListener>();
    }
}
