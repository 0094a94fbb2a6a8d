using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Client side of IServerAdminAsyncApi: changes to databases, people, org units and metadata,
    /// indexing progress, licences, sessions and reservations.
    /// </summary>
    public interface IServerAdminCallback
    {
        void NotifyDatabaseChanged(DatabaseChangeset changeset);
        void NotifyPersonChanged(string databaseName, PersonChangeset changeset);
        void NotifyOrganisationUnitChanged(string databaseName, OrganisationUnitChangeset changeset);
        void NotifyDMetadataChanged(string databaseName, DMetadataChangeset changeset);
        void NotifyConnectionCountFromServer(int licenseType, int licenseCount);
        void NotifyReservationsChanged();
        void NotifyIndexingStateChanged(string databaseName, ushort percent);
        void NotifySessionsFromServer(int licenseType, int licenseCount, int sessionsCount, Guid licenseId);
        void NotifyLicenseChanged();
    }
}
