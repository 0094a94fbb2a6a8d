/*
 * Collects every IObjectChangeHandler export without wrapping it, and OnImportsSatisfied copies
 * the imported sequence into a list.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    class ObjectChangeHandlerImporter : IPartDefinitionImporterMany<IObjectChangeHandler>
    {
        public IEnumerable<IObjectChangeHandler> GetImport()
        {
            return _objectChangeHandlers;
        }

        public void OnImportsSatisfied()
        {
            // ToList fixes the set once, so each GetImport caller enumerates the same items; the
            // null-conditional operator keeps a null sequence null instead of throwing.
            _objectChangeHandlers = _objectChangeHandlers?.ToList();
        }

        [ImportMany(typeof(IObjectChangeHandler))]
        private IEnumerable<IObjectChangeHandler> _objectChangeHandlers = Enumerable.Empty<IObjectChangeHandler>();
    }
}
