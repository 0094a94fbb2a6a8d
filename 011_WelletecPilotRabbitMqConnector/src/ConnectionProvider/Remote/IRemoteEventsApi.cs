using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.RabbitMqConnector.ConnectionProvider.Remote
{
    /// <summary>
    /// The server's change events for a client that subscribed with rules: live notifications go
    /// to the one listener set here, and changesets missed while away are fetched per rule and
    /// acknowledged one by one.
    /// </summary>
    public interface IRemoteEventsApi
    {
        void SubscribeChanges(IEnumerable<DRule> rules);

        void SetEventsListener(IRemoteEventsListener remoteEventsListener);

        /// <summary>
        /// Item1 is the rule id, Item2 the changesets that matched it while the client was away.
        /// </summary>
        IEnumerable<Tuple<Guid, IEnumerable<DChangesetData>>> GetMissedChanges();

        /// <summary>
        /// Removes the changeset from the rule's missed queue on the server.
        /// </summary>
        void AcceptChange(Guid changesetId, Guid ruleId);
    }
}
