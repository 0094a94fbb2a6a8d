/*
 * Collects every IDataPlugin export, and OnImportsSatisfied replaces the sequence with a list that
 * wraps each plugin in a CrossDomainDataPlugin.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    class DataPluginsImporter : IPartDefinitionImporterMany<IDataPlugin>
    {
        public IEnumerable<IDataPlugin> GetImport()
        {
            return _dataPlugins;
        }

        public void OnImportsSatisfied()
        {
            // An empty or null sequence is left as it is, so GetImport returns that sequence and
            // not a new empty list.
            if (_dataPlugins != null && _dataPlugins.Any())
            {
                _dataPlugins = _dataPlugins.Select(p => new CrossDomainDataPlugin(p)).ToList();
            }
        }

        [ImportMany(typeof(IDataPlugin))]
        private IEnumerable<IDataPlugin> _dataPlugins = Enumerable.Empty<IDataPlugin>();
    }
}
