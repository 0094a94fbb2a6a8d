/*
 * Exports a chosen subset of the current metadata's types and automation scripts through an
 * injected serializer. Both Export overloads overwrite the held metadata's lists with the
 * selection, dropping deleted types and sorting the rest by Sort, then serialize it wrapped in an
 * SConfiguration, so the held metadata keeps the filtered contents afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.DataClasses.Utils
{
    public class ExportConfigurationService
    {
        private readonly IConfigurationSerializer _serializer;
        private readonly DMetadata _currentMetadata;

        public ExportConfigurationService(IConfigurationSerializer serializer, DMetadata currentMetadata)
        {
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            _currentMetadata = currentMetadata ?? throw new ArgumentNullException(nameof(currentMetadata));
        }

        public void Export(string filename)
        {
            Export(filename, _currentMetadata.Types, _currentMetadata.AutomationConfig);
        }

        public void Export(string filename, IEnumerable<MType> selectedTypes, IEnumerable<AutomationScript> selectedScripts)
        {
            // The selections are copied before the lists are cleared because the one-argument
            // overload passes those same lists, and deferred enumeration would then see them
            // empty.
            var notDeletedTypes = selectedTypes.Where(t => !t.IsDeleted).ToList();
            var scripts = selectedScripts.ToList();
            _currentMetadata.Types.Clear();
            // OrderBy is stable, so types with equal Sort values keep their selection order.
            _currentMetadata.Types.AddRange(notDeletedTypes.OrderBy(x => x.Sort));

            _currentMetadata.AutomationConfig.Clear();
            _currentMetadata.AutomationConfig.AddRange(scripts);
            
            var config = new SConfiguration {Metadata = _currentMetadata};
            _serializer.Serialize(filename, config);
        }
    }
}
