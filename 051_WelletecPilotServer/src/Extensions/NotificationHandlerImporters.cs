/*
 * Two MEF importers, one for each notification payload type, gather all INotificationHandler
 * exports for their type and expose them through GetImport. After composition fills the field,
 * OnImportsSatisfied replaces it with a materialized list, or leaves it null if composition
 * assigned nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Extensions;

[ImportPartDefinitionType]
internal class NotificationHandlerDNotificationChangesetImporter : IPartDefinitionImporterMany<INotificationHandler<DNotificationChangeset>>,
    System.ComponentModel.Composition.IPartImportsSatisfiedNotification,
    IServerImportConstraint<INotificationHandler<DNotificationChangeset>>
{
    [System.ComponentModel.Composition.ImportMany(typeof (INotificationHandler<DNotificationChangeset>))]
    private IEnumerable<INotificationHandler<DNotificationChangeset>> _instance;

    public IEnumerable<INotificationHandler<DNotificationChangeset>> GetImport()
    {
        return _instance;
    }

    public void OnImportsSatisfied()
    {
        // Copying into a List here means every GetImport call returns the same handler instances
        // in a fixed order. The null-conditional keeps a null field null rather than throwing.
        _instance = _instance?.ToList();
    }
}

[ImportPartDefinitionType]
internal class NotificationHandlerNotifiableDMessageImporter : IPartDefinitionImporterMany<INotificationHandler<NotifiableDMessage>>,
    System.ComponentModel.Composition.IPartImportsSatisfiedNotification,
    IServerImportConstraint<INotificationHandler<NotifiableDMessage>>
{
    [System.ComponentModel.Composition.ImportMany(typeof (INotificationHandler<NotifiableDMessage>))]
    private IEnumerable<INotificationHandler<NotifiableDMessage>> _instance;

    public IEnumerable<INotificationHandler<NotifiableDMessage>> GetImport()
    {
        return _instance;
    }

    public void OnImportsSatisfied()
    {
        _instance = _instance?.ToList();
    }
}
