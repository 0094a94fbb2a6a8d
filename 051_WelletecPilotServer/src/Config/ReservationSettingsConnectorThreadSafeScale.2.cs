/*
 * Wraps a ReservationSettingsConnector it owns behind one ReaderWriterLockSlim, and tells other
 * nodes about changes through the Redis events manager. Each mutation runs the inner change and
 * then NotifyReservationsChanged inside one SafeWrite. The notice therefore goes out only after
 * the local list has been changed and saved, and not at all if the inner call throws. Queries copy
 * results inside SafeRead. InitializeAsync loads the list first and subscribes this object second.
 */
using System;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;
using System.Collections.Generic;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Config;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core.gRPC;

namespace Welletec.Pilot.Server.Config
{
    public class ReservationSettingsConnectorThreadSafeScale : IReservationSettingsConnector, IReservationSettingsChangedListener, IStartupInitializable, IDisposable
    {
        private readonly IReservationSettingsConnector _reservationSettingsConnector;
        private readonly System.Threading.ReaderWriterLockSlim _locker;
        /// <summary>
        /// Set only in InitializeAsync and null before then, hence the null-conditional in Dispose.
        /// </summary>
        private IDisposable _subscription;
        private readonly IRedisEventsManager _redisEventsManager;

        public ReservationSettingsConnectorThreadSafeScale(IReservationSettingsDb reservationSettingsDb, IRedisEventsManager redisEventsManager)
        {
            _locker = new System.Threading.ReaderWriterLockSlim();
            _reservationSettingsConnector = new ReservationSettingsConnector(reservationSettingsDb);
            _redisEventsManager = redisEventsManager;
        }

        public async Task InitializeAsync()
        {
            // Loading first means the list exists before any change event can trigger a reload
            // through OnReservationChanged.
            await _reservationSettingsConnector.InitializeAsync();
            _subscription = _redisEventsManager.Subscribe(this);
        }

        public void InsertOrUpdate(DReservation reservation)
        {
            // If InsertOrUpdate throws on a duplicate org unit, NotifyChanged is never reached, so
            // no other node is told.
            _locker.SafeWrite(() =>
            {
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
            return _locker.SafeRead(() => _reservationSettingsConnector.GetAmountForProducts(products, licenseId));
        }

        public IReadOnlyList<DReservation> Get()
        {
            // The copy is taken inside the read lock, giving the caller a list that later writes
            // do not alter.
            return _locker.SafeRead(() => new List<DReservation>(_reservationSettingsConnector.Get()));
        }

        public IEnumerable<DReservation> Get(Guid databaseId, int productId)
        {
            return _locker.SafeRead(() => new List<DReservation>(_reservationSettingsConnector.Get(databaseId, productId)));
        }

        public IEnumerable<DReservation> Get(Guid databaseId)
        {
            // Materialises the inner deferred query while the lock is still held.
            return _locker.SafeRead(() => new List<DReservation>(_reservationSettingsConnector.Get(databaseId)));
        }

        public void OnReservationChanged()
        {
            // Re-reads the store under SafeWrite, so no reader copies the list while it is being
            // replaced.
            _locker.SafeWrite(() => _reservationSettingsConnector.OnReservationChanged());
        }

        private void NotifyChanged()
        {
            // The notification carries no data, so receivers can only re-read the whole list.
            _redisEventsManager.NotifyReservationsChanged();
        }

        public void Dispose()
        {
            // The inner connector is not disposed here; its Dispose has an empty body.
            _subscription?.Dispose();
            _locker.Dispose();
        }
    }
}
