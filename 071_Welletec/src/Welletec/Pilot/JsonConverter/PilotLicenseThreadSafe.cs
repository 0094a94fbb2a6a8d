/*
 * Serializes access to a wrapped IPilotLicense with one ReaderWriterLockSlim: queries run under
 * the shared read lock through SafeGet, while Consume and Release take the exclusive write lock
 * through SafeSet. Both helpers release the lock in finally, even when the wrapped call throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.LicenseCoreShared;

namespace Welletec.Pilot.JsonConverter
{
    class PilotLicenseThreadSafe : IPilotLicense
    {
        private readonly IPilotLicense _pilotLicense;
        private readonly ReaderWriterLockSlim _locker;

        public PilotLicenseThreadSafe(IPilotLicense pilotLicense)
        {
            _pilotLicense = pilotLicense;
            // Each wrapper owns its lock, so only calls through the same wrapper exclude each
            // other.
            _locker = new ReaderWriterLockSlim();
        }

        public int GetConsumed(int licenseType)
        {
            return SafeGet(() => _pilotLicense.GetConsumed(licenseType));
        }

        public DateTime Validity => 
            SafeGet(() => _pilotLicense.Validity);

        public bool IsExpired() => 
            SafeGet(_pilotLicense.IsExpired);

        public bool IsCheated() => 
            SafeGet(_pilotLicense.IsCheated);

        public List<int> GetLicenseCodes() => 
            SafeGet(_pilotLicense.GetLicenseCodes);

        public Dictionary<UserProductIdentity, ConsumedLicense> GetConsumedLicenses(int licenseType) => 
            SafeGet(()=> _pilotLicense.GetConsumedLicenses(licenseType));

        public void Release(Guid sessionId, int licenseType) => 
            SafeSet(() => { 
                _pilotLicense.Release(sessionId, licenseType); 
                // Release returns nothing, so this list only satisfies SafeSet's result type and
                // is discarded.
                return new List<UserSession>(); 
            });

        public List<UserSession> Consume(UserSession userSession, ReservationRule reservationRule = null) => 
            SafeSet(() => _pilotLicense.Consume(userSession, reservationRule));


        private T SafeSet<T>(Func<T> setAction)
        {
            // Exclusive; the default no-recursion policy makes a nested call into this wrapper on
            // the same thread throw.
            _locker.EnterWriteLock();
            try
            {
                return setAction();
            }
            finally
            {
                _locker.ExitWriteLock();
            }
        }

        private T SafeGet<T>(Func<T> getAction)
        {
            // Readers share this lock, so getters may run in parallel but never alongside Consume
            // or Release.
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
