/*
 * Gathers every exported IMetricsApi part through MEF. After composition, OnImportsSatisfied
 * materialises the imported sequence into a list, leaving null as null, and GetImport hands that
 * list out.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.ServerExtensions.SDK;
using ImportPartDefinitionTypeAttribute = Welletec.Pilot.Common.Extensions.ImportPartDefinitionTypeAttribute;

namespace Welletec.Pilot.Server.Extensions
{
    [ImportPartDefinitionType]
    internal class MetricsApiImporter : Welletec.Pilot.Common.Extensions.IPartDefinitionImporterMany<IMetricsApi>
    {
        [ImportMany(typeof(IMetricsApi))]
        private IEnumerable<IMetricsApi> _metricsApis;

        public IEnumerable<IMetricsApi> GetImport()
        {
            return _metricsApis;
        }

        public void OnImportsSatisfied()
        {
            _metricsApis = _metricsApis?.ToList();
        }
    }
}
