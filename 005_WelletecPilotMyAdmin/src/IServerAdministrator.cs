using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;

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

        /// <summary>
        /// The server's journal of administrator actions that match the request.
        /// </summary>
        List<DAdminAction> GetAdminJournalItems(AdminJournalRequest request);

        /// <summary>
        /// The licences the server holds, each as its licence file (LicenseDataEx XML).
        /// </summary>
        List<byte[]> GetLicensesInformation();

        /// <summary>
        /// Gives the server a licence file; the server checks it.
        /// </summary>
        string UploadLicenseToServer(byte[] buffer, string fileName);

        void DeleteLicenseFromServer(Guid licenseId);

        void ReplaceLicense(byte[] buffer, string fileName, Guid licenseToReplace);

        /// <summary>
        /// Every reservation of licence seats the server keeps.
        /// </summary>
        IEnumerable<DReservation> GetAllReservations();

        void DeleteReservationById(Guid id);
    }
}
