/*
 * Wraps a ReservationSettingsConnector that it creates and owns, guarding it with one
 * ReaderWriterLockSlim. Mutators and OnReservationChanged go through SafeWrite, and queries go
 * through SafeRead. The Get overloads copy results into new lists inside the lock, so later writes
 * do not change what callers hold. The DReservation objects inside those lists are still shared
 * with the inner connector.
 */
using System;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;
using System.Collections.Generic;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Config;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core.gRPC;
using log4net;

namespace Welletec.Pilot.Server.Config
{
    public class ReservationSettingsConnectorThreadSafe : IReservationSettingsConnector, IReservationSettingsChangedListener, IStartupInitializable, IDisposable
    {
        /// <summary>
        /// Created in the constructor and reachable only through this wrapper, so every access to
        /// it passes through the lock.
        /// </summary>
        private readonly IReservationSettingsConnector _reservationSettingsConnector;
        private readonly System.Threading.ReaderWriterLockSlim _locker;

        public ReservationSettingsConnectorThreadSafe(IReservationSettingsDb reservationSettingsDb)
        {
            _locker = new System.Threading.ReaderWriterLockSlim();
            _reservationSettingsConnector = new ReservationSettingsConnector(reservationSettingsDb);
        }

        /// <summary>
        /// Not locked. The inner list is assigned here, so this has to finish before concurrent
        /// calls start.
        /// </summary>
        public Task InitializeAsync()
        {
            return _reservationSettingsConnector.InitializeAsync();
        }

        public void InsertOrUpdate(DReservation reservation)
        {
            _locker.SafeWrite(() => _reservationSettingsConnector.InsertOrUpdate(reservation));
        }

        public void DeleteByDatabaseId(Guid databaseId)
        {
            _locker.SafeWrite(() => _reservationSettingsConnector.DeleteByDatabaseId(databaseId));
        }

        public void DeleteByLicense(Guid licenseId)
        {
            _locker.SafeWrite(() => _reservationSettingsConnector.DeleteByLicense(licenseId));
        }

        public void DeleteByOrgUnit(Guid databaseId, int orgUnitId)
        {
            _locker.SafeWrite(() => _reservationSettingsConnector.DeleteByOrgUnit(databaseId, orgUnitId));
        }
        
        public void MoveToNewLicense(Guid licenseId, Guid newLicenseId)
        {
            _locker.SafeWrite(() => _reservationSettingsConnector.MoveToNewLicense(licenseId, newLicenseId));
        }

        public void DeleteById(Guid id)
        {
            _locker.SafeWrite(() => _reservationSettingsConnector.DeleteById(id));
        }

        public Dictionary<int, int> GetAmountForProducts(IEnumerable<int> products, Guid licenseId)
        {
           // The inner call builds a fresh dictionary, so no copy is needed. The products sequence
           // is enumerated while the lock is held.
           return _locker.SafeRead(() => _reservationSettingsConnector.GetAmountForProducts(products, licenseId));
        }

        public IReadOnlyList<DReservation> Get()
        {
            // The list is copied under the lock, so the caller reads a snapshot.
            return _locker.SafeRead(() => new List<DReservation>(_reservationSettingsConnector.Get()));
        }

        public IEnumerable<DReservation> Get(Guid databaseId, int productId)
        {
            // The query is run under the lock, so the caller enumerates a snapshot.
            return _locker.SafeRead(() => new List<DReservation>(_reservationSettingsConnector.Get(databaseId, productId)));
        }

        public IEnumerable<DReservation> Get(Guid databaseId)
        {
            // Without the copy, the inner connector's deferred Where would enumerate the list
            // after the lock had been released.
            return _locker.SafeRead(() => new List<DReservation>(_reservationSettingsConnector.Get(databaseId)));
        }

        public void OnReservationChanged()
        {
            // The reload swaps the inner list, so it takes the write side to keep readers from
            // copying mid-swap.
            _locker.SafeWrite(() => _reservationSettingsConnector.OnReservationChanged());
        }

        /// <summary>
        /// The inner connector is disposed before the lock. Calls made after Dispose fail on the
        /// disposed lock.
        /// </summary>
        public void Dispose()
        {
            _reservationSettingsConnector.Dispose();
            _locker.Dispose();
        }
    }
}
