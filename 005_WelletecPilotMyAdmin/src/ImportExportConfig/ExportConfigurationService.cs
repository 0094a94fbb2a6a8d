/*
 * Writes the held metadata to a file through the injected serializer, after replacing its type and
 * automation-script lists with a chosen subset. The metadata object is changed in place, so
 * anything sharing it sees the filtered lists afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Utils;

namespace Welletec.Pilot.MyAdmin.ImportExportConfig
{
    internal class ExportConfigurationService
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
            // Passes the metadata's own lists, so every non-deleted type and every script is kept.
            Export(filename, _currentMetadata.Types,_currentMetadata.AutomationConfig);
        }

        public void Export(string filename, IEnumerable<MType> selectedTypes, IEnumerable<AutomationScript> selectedScripts)
        {
            // Copies both inputs before the clears below, since they may be the very lists being
            // cleared.
            var selectedTypesTmp = selectedTypes.Where(t => !t.IsDeleted).ToList();
            // A null script selection exports no scripts.
            var selectedScriptsTmp = selectedScripts?.ToList() ?? new List<AutomationScript>();
            _currentMetadata.Types.Clear();
            // Types are written in ascending Sort order.
            _currentMetadata.Types.AddRange(selectedTypesTmp.OrderBy(x => x.Sort));
            _currentMetadata.AutomationConfig.Clear();
            _currentMetadata.AutomationConfig.AddRange(selectedScriptsTmp);
            var configuration = new SConfiguration { Metadata = _currentMetadata };
            _serializer.Serialize(filename, configuration);
        }
    }
}
