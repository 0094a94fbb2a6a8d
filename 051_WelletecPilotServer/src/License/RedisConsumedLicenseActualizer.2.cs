/*
 * Keeps this node's license registration current in Redis. The constructor starts a timer that
 * fires at once and then repeatedly, and each tick refreshes this node before clearing expired
 * nodes. Failures are logged, and the timer keeps running.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.RedisConnector;
using log4net;

namespace Welletec.Pilot.Server.License
{
    internal class RedisConsumedLicenseActualizer : IDisposable
    {
        private readonly IRedisNodesActualizer _redisNodesActualizer;
        private readonly System.Threading.Timer _timer;

        public RedisConsumedLicenseActualizer(IRedisNodesActualizer redisNodesActualizer)
        {
            _redisNodesActualizer = redisNodesActualizer;

            // The period is a third of the license expiration time. For example, a 30 s expiration
            // gives a period of 10000 ms.
            var period = (int) (_redisNodesActualizer.LicenseExpirationTime.TotalMilliseconds / 3);
            _timer = new System.Threading.Timer(state => RefreshLicensesAsync(), null, 0, period);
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
                // The timer lambda discards the returned task, so errors are caught and logged
                // here; otherwise nothing would observe them.
                LogManager.GetLogger("RedisConsumedLicenseActualizer")
                        .Error(e);
            }
          
        }

      

        public void Dispose()
        {
           _timer.Dispose();
        }
    }
}
