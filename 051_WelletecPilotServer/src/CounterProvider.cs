/*
 * Issues sequential numbers from named counters kept in server storage, and sets a counter back to
 * zero once its stored reset time has passed. GetValueAsync reads the counter, takes the storage
 * lock, reads it again and increments it. GetCounterAsync applies the reset on every read.
 * UpdateCounterAsync stamps a new reset time from the counter's period before writing, and
 * NextResetTime computes that moment on the local calendar and converts it to UTC.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    internal class CounterProvider : ICounterProvider, IAsyncNumeratorKeywordProvider<INObject>
    {
        /// <summary>
        /// Fixed id passed to TryAcquireLockAsync, so every counter increment in this class asks
        /// for the same storage lock.
        /// </summary>
        private const long NUMERATOR_LOCK_ID = 111222333444555666;

        private readonly IServerStorage _storage;

        public CounterProvider(IServerStorage storage)
        {
            _storage = storage;
        }

        public async Task<object> GetValueAsync(INObject obj, string keyword, string format, int depth = 0)
        {
            var counter = await GetCounterAsync(keyword);
            if (counter == null)
                return null;

            await _storage.TryAcquireLockAsync(NUMERATOR_LOCK_ID);

            // The counter is read again after the lock so the increment starts from the value
            // stored at that point, not the one read before waiting; any reset due by now is
            // applied here too.
            counter = await GetCounterAsync(keyword);
            counter.Value += 1;
            await _storage.UpdateCounterAsync(counter);

            return counter.Value;
        }

        public Task<IEnumerable<object>> GetValuesAsync(INObject obj, string keyword, string format, int depth = 0)
        {
            throw new NotSupportedException("Multi-value mode is not supported");
        }


        public async Task<DCounter> GetCounterAsync(string name)
        {
            var counter = await _storage.GetCounterAsync(name);

            if (counter == null)
                return null;

            // A counter whose reset time has passed goes back to 0 and is saved through
            // UpdateCounterAsync, which also moves NextResetTime forward so the reset does not
            // repeat.
            if (UtcNow > counter.NextResetTime)
            {
                counter.Value = 0;
                await UpdateCounterAsync(counter);
            }

            return counter;
        }

        public async Task UpdateCounterAsync(DCounter value)
        {
            if (string.IsNullOrEmpty(value.Name))
                throw new PilotServerException("The name of the counter can not be empty");

            value.NextResetTime = NextResetTime(value.ResetPeriod);

            await _storage.UpdateCounterAsync(value);
        }

        public async Task DeleteCounterAsync(string name)
        {

            await _storage.DeleteCounterAsync(name);
        }

        public virtual DateTime UtcNow
        {
            get
            {
                return DateTime.UtcNow;
            }
        }

        internal DateTime NextResetTime(CounterResetPeriod period)
        {
            DateTime utcNow = UtcNow;
            DateTime dt = utcNow.ToLocalTime();

            switch (period)
            {
                case CounterResetPeriod.None:
                    // MaxValue is never exceeded by the comparison in GetCounterAsync, so counters
                    // without a period never reset.
                    return DateTime.MaxValue;

                case CounterResetPeriod.Monthly:
                    dt = new DateTime(dt.Year, dt.Month, 1);
                    dt = dt.AddMonths(1);
                    return dt.ToUniversalTime();

                case CounterResetPeriod.Quarterly:
                    var quarterStart = new DateTime(dt.Year, 1, 1);
                    // For month 5, (5 - 1) / 3 * 3 + 3 = 6, so January 1 plus 6 months is the
                    // first day of month 7; month 12 gives 12 months, which is January 1 of the
                    // next year.
                    quarterStart = quarterStart.AddMonths((dt.Month - 1) / 3 * 3 + 3);
                    return quarterStart.ToUniversalTime();

                case CounterResetPeriod.Yearly:
                    dt = new DateTime(dt.Year, 1, 1);
                    dt = dt.AddYears(1);
                    return dt.ToUniversalTime();

                default:
                    throw new NotSupportedException("period");
            }
        }
    }
}
