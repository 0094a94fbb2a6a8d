using System;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Core.Config;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// Farm-wide configuration and licence events; it also implements
    /// ISessionReleaseCommandListener, so it can itself receive session release commands.
    /// </summary>
    public interface IRedisEventsManager: IRedisManagerBase, ISessionReleaseCommandListener
    {
        void NotifyServerAdminsChanged();

        void NotifyDatabaseStateChanged(RedisDatabaseStateData data);

        void NotifyLdapChanged();

        void NotifyAdChanged();

        void NotifyUrlHandlerConfigurationChanged();

        /// <summary>
        /// Both old and new names are sent so receivers can re-key anything stored under the old
        /// name.
        /// </summary>
        void NotifyDatabaseRenamed(string oldName, string newName);

        void NotifyDatabaseDetached(string dbName);

        void NotifyLicenseChanged();

        void NotifyReservationsChanged();

        IDisposable Subscribe(IRedisServerAdminChangedListener listener);

        IDisposable Subscribe(IRedisDatabaseChangedListener listener);

        IDisposable Subscribe(IRedisLdapChangedListener listener);

        IDisposable Subscribe(IRedisAdChangedListener listener);

        IDisposable Subscribe(IRedisDatabaseStateListener listener);

        IDisposable Subscribe(IRedisUrlHandlerConfigurationChangedListener listener);

        IDisposable Subscribe(IRedisLicenseChangedListener listener);

        IDisposable Subscribe(IReservationSettingsChangedListener listener);

        /// <summary>
        /// Takes the same listener type the manager implements, letting other listeners receive
        /// forwarded session release commands.
        /// </summary>
        IDisposable Subscribe(ISessionReleaseCommandListener listener);
    }
}
