/*
 * Serialises access to a ReservationSettingsConnector that it creates and owns over the given
 * database, using one ReaderWriterLockSlim. Every mutating call runs inside SafeWrite, and so does
 * OnReservationChanged, which swaps the whole list. Queries run inside SafeRead. Query results are
 * copied into new lists while the lock is held, so callers enumerate a snapshot that later writes
 * cannot change under them. The reservation objects themselves are still shared.
 */
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Config;
using Welletec.Pilot.Server.Core.gRPC;
using System.Threading.Tasks;
using System;

namespace Welletec.Pilot.Server.Config
{
    public class ReservationSettingsConnectorThreadSafe : IReservationSettingsConnector
    {
        private readonly IReservationSettingsConnector _reservationSettingsConnector;
        private readonly ReaderWriterLockSlim _locker;

        public ReservationSettingsConnectorThreadSafe(IReservationSettingsDb reservationSettingsDb)
        {
            _locker = new ReaderWriterLockSlim();
            _reservationSettingsConnector = new ReservationSettingsConnector(reservationSettingsDb);
        }

        /// <summary>
        /// Runs without the lock. Other calls depend on it having finished, because the inner
        /// connector's list is null until it loads.
        /// </summary>
        public Task InitializeAsync()
        {
            return _reservationSettingsConnector.InitializeAsync();
        }

        public void InsertOrUpdate(DReservation reservation)
        {
            _locker.SafeWrite(() =>
            {
                _reservationSettingsConnector.InsertOrUpdate(reservation);
            });
            
        }

        public void DeleteByDatabaseId(Guid databaseId)
        {
            _locker.SafeWrite(() =>
            {
                _reservationSettingsConnector.DeleteByDatabaseId(databaseId);
            });
        }

        public void DeleteByLicense(Guid licenseId)
        {
            _locker.SafeWrite(() =>
            {
                _reservationSettingsConnector.DeleteByLicense(licenseId);
            });
        }

        public void DeleteByOrgUnit(Guid databaseId, int orgUnitId)
        {
            _locker.SafeWrite(() =>
            {
                _reservationSettingsConnector.DeleteByOrgUnit(databaseId, orgUnitId);
            });
        }

        public void MoveToNewLicense(Guid licenseId, Guid newLicenseId)
        {
            _locker.SafeWrite(() =>
            {
                _reservationSettingsConnector.MoveToNewLicense(licenseId, newLicenseId);
            });
        }

        public void DeleteById(Guid id)
        {
            _locker.SafeWrite(() =>
            {
                _reservationSettingsConnector.DeleteById(id);
            });
        }

        public Dictionary<int, int> GetAmountForProducts(IEnumerable<int> products, Guid licenseId)
        {
            // The inner method already builds a fresh dictionary, so no extra copy is made here.
            return _locker.SafeRead(() =>
            {
                return _reservationSettingsConnector.GetAmountForProducts(products, licenseId);
            });
        }

        public IReadOnlyList<DReservation> Get()
        {
            return _locker.SafeRead(() =>
            {
                // The copy is taken under the read lock; returning the inner list directly would
                // let a caller read it while a writer modifies it.
                return new List<DReservation>(_reservationSettingsConnector.Get());
            });
        }

        public IEnumerable<DReservation> Get(Guid databaseId, int productId)
        {
            return _locker.SafeRead(() =>
            {
                return new List<DReservation>(_reservationSettingsConnector.Get(databaseId, productId));
            });
        }

        public IEnumerable<DReservation> Get(Guid databaseId)
        {
            return _locker.SafeRead(() =>
            {
                return new List<DReservation>(_reservationSettingsConnector.Get(databaseId));
            });
        }

        public void OnReservationChanged()
        {
            // Takes the write lock because the reload replaces the list that readers enumerate.
            _locker.SafeWrite(() => _reservationSettingsConnector.OnReservationChanged());
        }

        public void Dispose()
        {
            // Disposes the owned inner connector, then the lock; calls made after this fail on the
            // disposed lock.
            _reservationSettingsConnector.Dispose();
            _locker.Dispose();
        }
    }
}
