/*
 * Collects every MEF export of IReportExtension and freezes the collection into a list, which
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
    internal class ReportExtensionImporter : IPartDefinitionImporterMany<IReportExtension>
    {
        [ImportMany(typeof(IReportExtension))]
        private IEnumerable<IReportExtension> _services = Enumerable.Empty<IReportExtension>();

        public IEnumerable<IReportExtension> GetImport()
        {
            return _services;
        }

        /// <summary>
        /// Copying into a list fixes the set of extensions at this point, so repeated enumeration
        /// does not re-run the imported sequence. A null collection stays null.
        /// </summary>
        public void OnImportsSatisfied()
        {
            _services = _services?.ToList();
        }
    }
}
