/*
 * Keeps the license pool in step with the licenses stored in the configuration database. The
 * constructor subscribes to Redis license-change notifications only for a ServerConfigurationScale
 * that does not use a license file; otherwise nothing is subscribed and both fields stay null.
 * Each notification either installs a new license holder or reloads every stored license.
 */
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.JsonConverter.PublicNamespace;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.RedisConnector;
using System.IO;
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Server.License;

namespace Welletec.Pilot.Server.License
{
    public class LicenseConnectionPoolWrapper : IRedisLicenseChangedListener, System.IDisposable
    {
        private readonly ILicenseConnectionPool _licensePool;
        private readonly ServerConfigurationScale _scalableConfiguration;
        private readonly IReservationSettingsConnector _reservationSettingsConnector;
        private readonly IDisposable _subsription;

        public LicenseConnectionPoolWrapper(ILicenseConnectionPool licensePool, IReservationSettingsConnector reservationSettingsConnector, IDatabasesConfiguration databaseConfiguration)
        {
            _licensePool = licensePool;
            _reservationSettingsConnector = reservationSettingsConnector;
            if (databaseConfiguration is ServerConfigurationScale serverConfigurationScale && !databaseConfiguration.UseLicenseFile)
            {
                _scalableConfiguration = serverConfigurationScale;
                _subsription = _scalableConfiguration.RedisManager.Subscribe(this);
            }
        }

        public async Task OnLicenseChangedAsync()
        {
            var licenseConfig = _scalableConfiguration.ConfigDbConnector.ReadLicenseConfig();
            if (licenseConfig == null)
            {
                // With no stored license configuration, the pool gets a new holder built from the
                // Redis manager under the name given here instead of a reload.
                _licensePool.LicenseHolder = LicenseHolderFactory.Create(_scalableConfiguration.RedisManager, "pilot-license");
            }
            else
            {
                // Existing licenses are cleared first, so the loop leaves exactly the stored set
                // rather than a mix of old and new licenses.
                await _licensePool.LicenseHolder.RemoveLicensesAsync();
                foreach (var license in licenseConfig)
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        using (StreamWriter writer = new StreamWriter(stream))
                        {
                            await writer.WriteAsync(license.licenseContent);
                            await writer.FlushAsync();
                            // Flushing moves the writer's buffered text into the stream, and
                            // rewinding lets AddLicenseAsync read it from the start; without
                            // either step it would read no data.
                            stream.Position = 0;
                            await _licensePool.AddLicenseAsync(stream, license.reservationSettings);
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            // The wrapper disposes the scalable configuration it was given, as well as its
            // subscription; both are null when no subscription was made.
            _scalableConfiguration?.Dispose();
            _subsription?.Dispose();
        }
    }
}
