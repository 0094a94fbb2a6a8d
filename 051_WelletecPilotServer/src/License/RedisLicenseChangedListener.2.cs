/*
 * Reloads every license into the license pool whenever Redis reports a license change. The
 * constructor subscribes this instance to the events manager, and Dispose releases that
 * subscription. On each change, the license rows are read from the config database and the pool's
 * held licenses are removed. Each row's license text is then written into a fresh memory stream
 * and added to the pool together with its key.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.PostgresConnector;

namespace Welletec.Pilot.Server.License
{
    public class RedisLicenseChangedListener : IRedisLicenseChangedListener, IDisposable
    {
        private readonly ILicenseConnectionPool _licensePool;
        private readonly IConfigDatabaseConnector _configDatabaseConnector;
        private readonly IDisposable _subscription;

        public RedisLicenseChangedListener(ILicenseConnectionPool licensePool, IConfigDatabaseConnector configDatabaseConnector, IRedisEventsManager redisEventsManager)
        {
            _licensePool = licensePool;
            _configDatabaseConnector = configDatabaseConnector;

            _subscription = redisEventsManager.Subscribe(this);
        }

        public async Task OnLicenseChangedAsync()
        {
            var licenseConfig = _configDatabaseConnector.ReadLicenseConfig();

            // Removal comes before re-adding so that licenses dropped from the config don't
            // survive. Until the loop finishes, the pool holds only part of the set.
            await _licensePool.LicenseHolder.RemoveLicensesAsync();

            foreach (var license in licenseConfig)
            {
                // A StreamWriter built this way encodes as UTF-8 without a byte order mark.
                // Disposing the writer also closes the stream.
                using (var stream = new MemoryStream()) 
                using (var writer = new StreamWriter(stream))
                {
                    await writer.WriteAsync(license.LicenseData);
                    await writer.FlushAsync();

                    // The flush leaves the position at the end of the data. Rewinding lets the
                    // pool read the license text from the start.
                    stream.Position = 0;
                    await _licensePool.AddLicenseAsync(stream, license.LicenseKey);
                }
            }
        }

        public void Dispose()
        {
            _subscription.Dispose();
        }
    }
}
