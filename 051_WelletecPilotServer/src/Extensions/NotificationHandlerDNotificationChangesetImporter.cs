/*
 * Holds every INotificationHandler<DNotificationChangeset> export that MEF composition provides
 * and returns it from GetImport. The host base class creates this importer, adds it to its
 * composition batch and later finds it by its generic interface. After composition,
 * OnImportsSatisfied turns the imported sequence into a list.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;
using ImportPartDefinitionTypeAttribute = Welletec.Pilot.Common.Extensions.ImportPartDefinitionTypeAttribute;

namespace Welletec.Pilot.Server.Extensions
{
    [ImportPartDefinitionType]
    internal class NotificationHandlerDNotificationChangesetImporter : Welletec.Pilot.Common.Extensions.IPartDefinitionImporterMany<INotificationHandler<DNotificationChangeset>>,
        IPartImportsSatisfiedNotification, IServerImportConstraint<INotificationHandler<DNotificationChangeset>>
    {
        [ImportMany]
        private IEnumerable<INotificationHandler<DNotificationChangeset>> _instance;

        public IEnumerable<INotificationHandler<DNotificationChangeset>> GetImport()
        {
            return _instance;
        }

        public void OnImportsSatisfied()
        {
            // Materialising here makes each GetImport call enumerate the same handler instances; a
            // null field stays null.
            _instance = _instance?.ToList();
        }
    }
}
