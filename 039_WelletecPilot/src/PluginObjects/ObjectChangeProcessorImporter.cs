/*
 * Collects every IObjectChangeProcessor export without wrapping it, and OnImportsSatisfied copies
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
    class ObjectChangeProcessorImporter : IPartDefinitionImporterMany<IObjectChangeProcessor>
    {
        public IEnumerable<IObjectChangeProcessor> GetImport()
        {
            return _objectChangeProcessors;
        }

        public void OnImportsSatisfied()
        {
            // Copying once means repeated GetImport calls enumerate one fixed list, and a null
            // sequence stays null through the null-conditional operator.
            _objectChangeProcessors = _objectChangeProcessors?.ToList();
        }

        [ImportMany(typeof(IObjectChangeProcessor))]
        private IEnumerable<IObjectChangeProcessor> _objectChangeProcessors = Enumerable.Empty<IObjectChangeProcessor>();
    }
}
