/*
 * Wraps another reservation reader with a ReaderWriterLockSlim so writes run alone while reads may
 * run together. Each write goes through SafeSet under the write lock and each read through SafeGet
 * under the read lock, and both release the lock in finally even when the wrapped call throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;

namespace Welletec.Pilot.Server
{
    internal class ReservationSettingsReaderThreadSafe : IReservationSettingsReader
    {
        private readonly IReservationSettingsReader _reservationSettingsReader;
        private readonly ReaderWriterLockSlim _locker;

        public ReservationSettingsReaderThreadSafe(IReservationSettingsReader reservationSettingsReader)
        {
            _reservationSettingsReader = reservationSettingsReader;
            _locker = new ReaderWriterLockSlim();
        }

        public void InsertOrUpdate(DReservation reservation)
        {
            SafeSet(() => _reservationSettingsReader.InsertOrUpdate(reservation));
        }

        public void DeleteByDatabaseId(Guid databaseId)
        {
            SafeSet(() => _reservationSettingsReader.DeleteByDatabaseId(databaseId));
        }

        public void DeleteByOrgUnitId(Guid databaseId, int orgUnitId, int? productId)
        {
            SafeSet(() => _reservationSettingsReader.DeleteByOrgUnitId(databaseId, orgUnitId, productId));
        }

        public Dictionary<int, int> GetAmountForProducts(IEnumerable<int> products)
        {
            // The products sequence is enumerated by the wrapped reader while the read lock is
            // still held.
            return SafeGet(() => _reservationSettingsReader.GetAmountForProducts(products));
        }

        public IEnumerable<DReservation> Get(Guid databaseId, int productId)
        {
            // The result is copied under the read lock, so callers enumerate a snapshot that
            // writers cannot change.
            return SafeGet(() => new List<DReservation>(_reservationSettingsReader.Get(databaseId, productId)));
        }

        /// <summary>
        /// The lock uses the default no-recursion policy, so a delegate that calls back into this
        /// wrapper throws LockRecursionException.
        /// </summary>
        private void SafeSet(Action setAction)
        {
            _locker.EnterWriteLock();
            try
            {
                setAction();
            }
            finally
            {
                _locker.ExitWriteLock();
            }
        }

        private T SafeGet<T>(Func<T> getAction)
        {
            _locker.EnterReadLock();
            try
            {
                return getAction();
            }
            finally
            {
                _locker.ExitReadLock();
            }
        }
    }
}
