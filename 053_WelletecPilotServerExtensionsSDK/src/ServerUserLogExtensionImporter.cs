/*
 * MEF importer that gathers every IUserActionLogExtension export in its host's catalog, so that
 * ExtensionHost.Resolve<IUserActionLogExtension> can return them.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    [ImportPartDefinitionType]
    class ServerUserLogExtensionImporter : IPartDefinitionImporterMany<IUserActionLogExtension> , IPartImportsSatisfiedNotification, IServerImportConstraint<IUserActionLogExtension>
    {
        [ImportMany(typeof(IUserActionLogExtension))]
        private IEnumerable<IUserActionLogExtension> _extensions;

        public IEnumerable<IUserActionLogExtension> GetImport()
        {
            return _extensions;
        }

        public void OnImportsSatisfied()
        {
            // Copies the imported sequence into a list after composition so that every GetImport
            // caller sees the same fixed set; a null import stays null.
            _extensions = _extensions?.ToList();
        }
    }
}
