/*
 * MEF importer that gathers every IServerActivity export in its host's catalog, so that
 * ExtensionHost.Resolve<IServerActivity> can return them.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    [ImportPartDefinitionType]
    class ServerActivityImporter: IPartDefinitionImporterMany<IServerActivity>, IPartImportsSatisfiedNotification, IServerImportConstraint<IServerActivity>
    {
        [ImportMany(typeof(IServerActivity))]
        private IEnumerable<IServerActivity> _serverActivities;

        public IEnumerable<IServerActivity> GetImport()
        {
            return _serverActivities;
        }

        public void OnImportsSatisfied()
        {
            // Copies the imported sequence into a list after composition so that every GetImport
            // caller sees the same fixed set; a null import stays null.
            _serverActivities = _serverActivities?.ToList();
        }
    }
}
