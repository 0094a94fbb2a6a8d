/*
 * Gathers all IExternalTaskServiceAsync exports that MEF supplies and returns them from GetImport.
 * Once composition finishes, OnImportsSatisfied copies the sequence into a list, so later callers
 * enumerate a fixed set.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.Common.ExternalTasks;
using Welletec.Pilot.Common.Extensions;

namespace Welletec.Pilot.Server.Extensions
{
    [ImportPartDefinitionType]
    internal class ExternalTasksApiImporter : IPartDefinitionImporterMany<IExternalTaskServiceAsync >,
        IPartImportsSatisfiedNotification, IServerImportConstraint<IExternalTaskServiceAsync>
    {
        [ImportMany]
        private IEnumerable<IExternalTaskServiceAsync> _externalTasksApis;

        public IEnumerable<IExternalTaskServiceAsync> GetImport()
        {
            return _externalTasksApis;
        }

        public void OnImportsSatisfied()
        {
            // The null-conditional leaves the field null instead of throwing if composition never
            // assigned it.
            _externalTasksApis = _externalTasksApis?.ToList();
        }
    }
}
