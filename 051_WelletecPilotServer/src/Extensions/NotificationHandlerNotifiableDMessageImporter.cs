/*
 * Collects the INotificationHandler<NotifiableDMessage> exports that MEF composition provides and
 * returns them from GetImport. The host base class creates this importer, adds it to its
 * composition batch and later finds it by its generic interface. After composition,
 * OnImportsSatisfied turns the sequence into a list.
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
    internal class NotificationHandlerNotifiableDMessageImporter : Welletec.Pilot.Common.Extensions.IPartDefinitionImporterMany<INotificationHandler<NotifiableDMessage>>,
        IPartImportsSatisfiedNotification, IServerImportConstraint<INotificationHandler<NotifiableDMessage>>
    {
        [ImportMany]
        private IEnumerable<INotificationHandler<NotifiableDMessage>> _instance;

        public IEnumerable<INotificationHandler<NotifiableDMessage>> GetImport()
        {
            return _instance;
        }

        public void OnImportsSatisfied()
        {
            // Copying to a list gives each GetImport call the same handler instances; a null field
            // stays null.
            _instance = _instance?.ToList();
        }
    }
}
