/*
 * Declares the contract for storing reservations: inserting or updating them, deleting by id,
 * database, license or organisation unit, moving them to another license, and querying them,
 * including per-product amounts for a license. It also inherits the reservation-changed callback,
 * startup initialization and disposal, so one implementation fills all three roles.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;
using Welletec.Pilot.Server.Core.gRPC;

namespace Welletec.Pilot.Server.Core.Config
{
    public interface IReservationSettingsChangedListener
    {
        void OnReservationChanged();
    }

    public interface IReservationSettingsConnector : IReservationSettingsChangedListener, IStartupInitializable, IDisposable
    {
        void InsertOrUpdate(DReservation reservation);

        void DeleteByDatabaseId(Guid databaseId);

        void DeleteByLicense(Guid licenseId);

        void DeleteByOrgUnit(Guid databaseId, int orgUnitId);

        void MoveToNewLicense(Guid licenseId, Guid newLicenseId);

        void DeleteById(Guid id);

        Dictionary<int, int> GetAmountForProducts(IEnumerable<int> products, Guid licenseId);

        IReadOnlyList<DReservation> Get();

        IEnumerable<DReservation> Get(Guid databaseId, int productId);

        IEnumerable<DReservation> Get(Guid databaseId);
    }
}
