/*
 * Collects every IExternalTaskServiceAsync export that MEF composition supplies and hands the set
 * out through GetImport. Once imports are satisfied, the field is replaced by a List copy so that
 * callers enumerate a fixed collection.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.Common.ExternalTasks;

namespace Welletec.Pilot.Server.Extensions;

[ImportPartDefinitionType]
internal class ExternalTasksApiImporter : IPartDefinitionImporterMany<IExternalTaskServiceAsync>,
    System.ComponentModel.Composition.IPartImportsSatisfiedNotification,
    Welletec.Pilot.ServerExtensions.SDK.IServerImportConstraint<IExternalTaskServiceAsync>
{
    [System.ComponentModel.Composition.ImportMany(typeof(IExternalTaskServiceAsync))]
    private IEnumerable<IExternalTaskServiceAsync> _externalTasksApis;

    public IEnumerable<IExternalTaskServiceAsync> GetImport()
    {
        return _externalTasksApis;
    }

    public void OnImportsSatisfied()
    {
        _externalTasksApis = _externalTasksApis?.ToList();
    }
}
