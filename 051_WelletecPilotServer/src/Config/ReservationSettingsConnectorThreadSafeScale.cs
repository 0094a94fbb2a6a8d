/*
 * Works as the same locking wrapper as the single-node variant, and also publishes each change
 * through a Redis events manager. After loading, InitializeAsync subscribes this instance to the
 * events manager. Each successful mutation sends NotifyReservationsChanged while still holding the
 * write lock. OnReservationChanged reloads the list from the database under the write lock.
 */
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Config;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core.gRPC.Events;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Config
{
    public class ReservationSettingsConnectorThreadSafeScale : IReservationSettingsConnector
    {
        private readonly IReservationSettingsConnector _reservationSettingsConnector;
        private readonly ReaderWriterLockSlim _locker;
        /// <summary>
        /// Handle returned by Subscribe; it is null until InitializeAsync has run, hence the null
        /// check in Dispose.
        /// </summary>
        private IDisposable _subscription;
        private readonly IRedisEventsManager _redisEventsManager;


        public ReservationSettingsConnectorThreadSafeScale(IReservationSettingsDb reservationSettingsDb, IRedisEventsManager redisEventsManager)
        {
            _locker = new ReaderWriterLockSlim();
            _reservationSettingsConnector = new ReservationSettingsConnector(reservationSettingsDb);
            _redisEventsManager = redisEventsManager;
        }

        public async Task InitializeAsync()
        {
            // Loads before subscribing, so the instance joins change events only once it holds a
            // list.
            await _reservationSettingsConnector.InitializeAsync();
            _subscription = _redisEventsManager.Subscribe(this);
        }

        public void InsertOrUpdate(DReservation reservation)
        {
            _locker.SafeWrite(() =>
            {
                // NotifyChanged runs only if the inner call returns, after it has saved the list.
                // A rejected write, such as a duplicate org unit, sends no event.
                _reservationSettingsConnector.InsertOrUpdate(reservation);
                NotifyChanged();
            });
        }

        public void DeleteByDatabaseId(Guid databaseId)
        {
            _locker.SafeWrite(() =>
            {
                _reservationSettingsConnector.DeleteByDatabaseId(databaseId);
                NotifyChanged();
            });
        }

        public void DeleteByLicense(Guid licenseId)
        {
            _locker.SafeWrite(() =>
            {
                _reservationSettingsConnector.DeleteByLicense(licenseId);
                NotifyChanged();
            });
        }

        public void DeleteByOrgUnit(Guid databaseId, int orgUnitId)
        {
            _locker.SafeWrite(() =>
            {
                _reservationSettingsConnector.DeleteByOrgUnit(databaseId, orgUnitId);
                NotifyChanged();
            });
        }

        public void MoveToNewLicense(Guid licenseId, Guid newLicenseId)
        {
            _locker.SafeWrite(() =>
            {
                _reservationSettingsConnector.MoveToNewLicense(licenseId, newLicenseId);
                NotifyChanged();
            });
        }

        public void DeleteById(Guid id)
        {
            _locker.SafeWrite(() =>
            {
                _reservationSettingsConnector.DeleteById(id);
                NotifyChanged();
            });
        }

        public Dictionary<int, int> GetAmountForProducts(IEnumerable<int> products, Guid licenseId)
        {
            return _locker.SafeRead(() =>
            {
                return _reservationSettingsConnector.GetAmountForProducts(products, licenseId);
            });
        }

        public IReadOnlyList<DReservation> Get()
        {
            return _locker.SafeRead(() =>
            {
                // Copied under the read lock, so callers get a snapshot of the list rather than
                // the live one.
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
            // Replaces the in-memory list with the database contents, so it needs exclusive access
            // against readers.
            _locker.SafeWrite(() => _reservationSettingsConnector.OnReservationChanged());
        }

        private void NotifyChanged()
        {
            // Sent from inside the write lock, so the event goes out before any other write on
            // this instance can begin.
            _redisEventsManager.NotifyReservationsChanged();
        }

        public void Dispose()
        {
            // Ends the subscription before disposing the lock.
            _subscription?.Dispose();
            _locker.Dispose();
        }
    }
}
