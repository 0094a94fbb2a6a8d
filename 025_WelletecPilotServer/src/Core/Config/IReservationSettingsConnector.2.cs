/*
 * Declares the contract for keeping reservations: inserting or updating one, deleting by id,
 * database, license or org unit, moving them to another license, and reading them all, per
 * database or per database and product. Implementers also receive reservation change
 * notifications, take part in startup initialization and are disposable.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.gRPC;

namespace Welletec.Pilot.Server.Core.Config
{
    public interface IReservationSettingsChangedListener
    {
        void OnReservationChanged();
    }

    public interface IReservationSettingsConnector: IReservationSettingsChangedListener, IStartupInitializable, IDisposable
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
