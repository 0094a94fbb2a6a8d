/*
 * Declares the server administration operations that the admin client relies on: listing,
 * creating, attaching, detaching, renaming and deleting databases and changing their state,
 * uploading and removing licenses, managing server administrator accounts, and reading or changing
 * per-database product reservations and active sessions. Two events report changes to the database
 * list or the reservations, so listeners can reload them. Domains come through the inherited
 * IDomainsProvider, and file access goes through RemoteFileSystem.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.MyAdmin
{
    public interface IServerAdministration: IDomainsProvider
    {
        IEnumerable<AdminDatabaseInfo> GetDatabaseList();

        void CreateDatabase(string databaseName, string databaseDirectory, IEnumerable<string> fileArchiveFolders);

        /// <summary>
        /// This overload takes the file archive as a single FileArchiveRecord instead of a list of
        /// folder paths.
        /// </summary>
        void CreateDatabase(string databaseName, string databaseDirectory, FileArchiveRecord fileArchive);

        void AddDatabase(string databaseName, string databaseFullPath, IEnumerable<string> fileArchiveFolders);

        void DeleteDatabase(string databaseName);

        void DetachDatabase(string databaseName);

        void DetachAsNewDatabase(string databaseName);

        void SetDatabaseState(string databaseName, DatabaseState state);

        IDatabaseContext OpenDatabase(string name, Guid databaseId);

        event EventHandler<EventArgs> UpdatedDatabases;

        event EventHandler<EventArgs> UpdatedReservations;

        void RenameDatabase(string oldName, string newName);

        string UploadLicenseToServer(byte[] buffer);

        string DeleteLicenseFromServer();

        byte[] GetLicenseInformation();

        void GetLicenseConnections();

        IRemoteFileSystem RemoteFileSystem { get; }

        IEnumerable<DServerAdministrator> GetServerAdministrators();
        void CreateServerAdministrator(DServerAdministrator admin, string protectedPassword);
        /// <summary>
        /// protectedPassword defaults to null, so callers can update an administrator without
        /// passing a password.
        /// </summary>
        void UpdateServerAdministrator(DServerAdministrator admin, string protectedPassword = null);
        void DeleteServerAdministrator(DServerAdministrator admin);
        
      void UpdateReservations(DReservation value);
      IEnumerable<DReservation> GetReservations(Guid databaseId, int productId);
      void DeleteReservationByDataBaseId(Guid databaseId);
      void DeleteReservationsByOrgUrgUnitId(Guid databaseId, int positionId);
      Dictionary<int, int> GetReservationsCountByProducts(IEnumerable<int> products);
      IEnumerable<DActiveSession> GetActiveSessions(int productId);
    }
}
