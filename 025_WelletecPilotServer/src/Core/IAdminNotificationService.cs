/*
 * Declares notifications for administrators: changesets for a whole database or for a named
 * database's units, persons or metadata, session counts per license, indexing progress as a
 * percent, and license list or reservation changes.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    public interface IAdminNotificationService
    {
        void NotifyChangeset(DatabaseChangeset changeset);
        void NotifyChangeset(string databaseName, OrganisationUnitChangeset changeset);
        void NotifyChangeset(string databaseName, PersonChangeset changeset);
        void NotifyChangeset(string databaseName, DMetadataChangeset changeset);
        void NotifySessions(int licenseType, int licenseCount, int sessionsCount, Guid licenseId);
        void NotifyIndexingStateChanged(string databaseName, ushort percent);
        void NotifyLicenseListChanged();
        void NotifyReservations();
    }
}
