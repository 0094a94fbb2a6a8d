/*
 * Collects every ISettingsFeature export and returns them unchanged, because OnImportsSatisfied
 * neither wraps nor copies them.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    class CommonSettingsImporter : IPartDefinitionImporterMany<ISettingsFeature>
    {
        public IEnumerable<ISettingsFeature> GetImport()
        {
            return _settingFeatures;
        }

        public void OnImportsSatisfied()
        {

        }

        /// <summary>
        /// Starts as an empty sequence, so GetImport returns an empty sequence rather than null if
        /// it is called before composition fills the field.
        /// </summary>
        [ImportMany(typeof(ISettingsFeature))]
        private IEnumerable<ISettingsFeature> _settingFeatures = Enumerable.Empty<ISettingsFeature>();
    }
}
