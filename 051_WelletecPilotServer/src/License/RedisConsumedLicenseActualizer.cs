/*
 * Keeps this node's license entry in Redis current: a timer repeatedly refreshes this node's alive
 * record and then removes expired nodes. The timer runs until Dispose stops it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.RedisConnector;
using log4net;

namespace Welletec.Pilot.Server.License
{
    class RedisConsumedLicenseActualizer : IDisposable
    {
        private readonly IRedisNodesActualizer _redisNodesActualizer;
        private readonly Timer _timer;

        public RedisConsumedLicenseActualizer(IRedisNodesActualizer redisNodesActualizer)
        {
            _redisNodesActualizer = redisNodesActualizer;

            // The timer fires three times per LicenseExpirationTime, so a 90-second expiration
            // gives a period of 30000 ms.
            var interval = (int)(_redisNodesActualizer.LicenseExpirationTime.TotalMilliseconds / 3);
            // A due time of 0 runs the first refresh at once. The lambda discards the returned
            // task, so failures are seen only through the catch inside RefreshLicensesAsync.
            _timer = new Timer(state => RefreshLicensesAsync(), null, 0, interval);
        }

        private async Task RefreshLicensesAsync()
        {
            try
            {
                await _redisNodesActualizer.RefreshAliveNodeAsync();
                await _redisNodesActualizer.CleanExpiredNodesAsync();
            }
            catch (Exception e)
            {
                // The error is logged and swallowed, and the next tick tries again.
                LogManager.GetLogger(nameof(RedisConsumedLicenseActualizer)).Error(e);
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
