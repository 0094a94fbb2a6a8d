using System;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The server administration of a connected MyAdmin: IServerAdministration with the indexing
    /// progress of the databases and the notice that reservations were changed.
    /// </summary>
    public interface IServerAdministrator : IServerAdministration
    {
        event EventHandler<IndexingStateEventArgs> UpdatedIndexingState;

        void OnReservationsUpdated();
    }
}
