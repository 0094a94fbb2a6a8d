/*
 * Declares a store of license reservations that listens for reservation settings changes and must
 * be disposed. Reservations can be inserted or updated, deleted by id, database, license or org
 * unit, and moved from one license to another. They can be read in full, by database, or by
 * database and product, and amounts can be counted for a set of products under one license.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;

namespace Welletec.Pilot.Server
{
    public interface IReservationSettingsConnector : IReservationSettingsChangedListener, IDisposable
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
