/*
 * Receives each live changeset notification with the id of its matched rule.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.RabbitMqConnector.ConnectionProvider.Remote
{
    public interface IRemoteEventsListener
    {
        void NotifyChange(Guid ruleId, DChangesetData data);
    }
}
