/*
 * Hands out named counters kept in server storage and advances them when a numerator keyword is
 * resolved. GetValueAsync loads the counter through GetCounterAsync, takes a storage lock under a
 * fixed id, loads it again, adds one, saves it and returns the new value. GetCounterAsync sets a
 * counter back to zero once the clock passes its NextResetTime. Every save through
 * UpdateCounterAsync recomputes that time from the counter's reset period. UtcNow is the only
 * clock source, so overriding it moves both the reset check and the computed reset times.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    class CounterProvider : ICounterProvider, IAsyncNumeratorKeywordProvider<INObject>
    {
        private const long NUMERATOR_LOCK_ID = 111222333444555666;
        private readonly IServerStorage _storage;

        public CounterProvider(IServerStorage storage)
        {
            _storage = storage;
        }

        public async Task<object> GetValueAsync(INObject obj, string keyword, string format, int depth = 0)
        {
            // An unknown keyword returns null before any lock is taken.
            var counter = await GetCounterAsync(keyword);
            if (counter == null)
                return null;

            await _storage.TryAcquireLockAsync(NUMERATOR_LOCK_ID); // lock as we need to update values

            // Reading again after the lock means the increment starts from the value stored at
            // that moment, including any reset GetCounterAsync has just applied.
            counter = await GetCounterAsync(keyword); // double check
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

            // A Continuous counter has DateTime.MaxValue here, so this comparison never resets it.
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
            {
                throw new PilotServerException("The name of the counter can not be empty");
            }

            // The reset time is recalculated on each save from the current clock, not from the
            // previous reset time.
            value.NextResetTime = NextResetTime(value.ResetPeriod);
            await _storage.UpdateCounterAsync(value);
        }

        public async Task DeleteCounterAsync(string name)
        {
            await _storage.DeleteCounterAsync(name);
        }

        public virtual DateTime UtcNow => DateTime.UtcNow;

        /// <summary>
        /// Period boundaries are computed at local midnight and converted to UTC. Quarter example:
        /// in May, (5 - 1) / 3 * 3 + 3 = 6, so 1 January plus six months gives 1 July. In December,
        /// 11 / 3 * 3 + 3 = 12, which gives 1 January of the next year.
        /// </summary>
        internal DateTime NextResetTime(CounterResetPeriod period)
        {
            DateTime now = UtcNow.ToLocalTime();

            DateTime result;
            switch (period)
            {
                case CounterResetPeriod.Continuous:
                    return DateTime.MaxValue;
                case CounterResetPeriod.Monthly:
                    result = new DateTime(now.Year, now.Month, 1);
                    result = result.AddMonths(1);
                    return result.ToUniversalTime();
                case CounterResetPeriod.Quarter:
                    result = new DateTime(now.Year, 1, 1);
                    result = result.AddMonths((now.Month - 1) / 3 * 3 + 3);
                    return result.ToUniversalTime();
                case CounterResetPeriod.Yearly:
                    result = new DateTime(now.Year, 1, 1);
                    result = result.AddYears(1);
                    return result.ToUniversalTime();
                default:
                    throw new NotSupportedException("period");
            }
        }
    }
}
