/*
 * Collects every MEF export of IReportExtension2 and freezes the collection into a list, which
 * GetImport returns.
 */
using System.Linq;
using Welletec.Pilot.SDK.Reports;
using System.Collections.Generic;
using System.ComponentModel.Composition;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class ReportExtension2Importer : IPartDefinitionImporterMany<IReportExtension2>
    {
        [ImportMany(typeof(IReportExtension2))]
        private IEnumerable<IReportExtension2> _services = Enumerable.Empty<IReportExtension2>();

        public IEnumerable<IReportExtension2> GetImport()
        {
            return _services;
        }

        /// <summary>
        /// ToList snapshots the imported sequence so each enumeration by callers sees the same
        /// items. The ?. operator leaves a null collection as null instead of throwing.
        /// </summary>
        public void OnImportsSatisfied()
        {
            _services = _services?.ToList();
        }
    }
}
