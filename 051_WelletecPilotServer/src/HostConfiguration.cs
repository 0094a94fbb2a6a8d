/*
 * Collects the server's configuration objects in one place. The reservation settings connector is
 * built once in the constructor, wrapped together with the optional Redis events manager, and
 * disposed with the host. The port, admin, LDAP, attribute-mapping and URL handler configurations
 * are fetched again on every property read. The port wrapper reads and writes straight through to
 * the server parameters.
 */
using System;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Config;
using Welletec.Pilot.Server.Config;

namespace Welletec.Pilot.Server
{
    class HostConfiguration : IDisposable
    {
        private readonly IDatabasesConfiguration _configuration;
        private readonly IRedisEventsManager _redisEventsManager;

        /// <summary>
        /// The Redis events manager defaults to null and is passed unchanged to the connector
        /// wrapper and to each Get call, so a host built without it hands null to all of them.
        /// </summary>
        public HostConfiguration(IDatabasesConfiguration configuration, IReservationSettingsDb reservationSettingsDb, IRedisEventsManager redisEventsManager = null)
        {
            _configuration = configuration;
            _redisEventsManager = redisEventsManager;
            ReservationSettingsConnector = new ReservationSettingsConnectorThreadSafe(new ReservationSettingsConnector(reservationSettingsDb), _redisEventsManager);
        }

        public IReservationSettingsConnector ReservationSettingsConnector { get; }

        public IServerPortsConfiguration ServerPortsConfiguration => new ServerPortsConfiguration(_configuration.Configuration.ServerParamaters);
        public IServerAdminConfiguration ServerAdminConfiguration => _configuration.GetServerAdminConfiguration(_redisEventsManager);
        public ILdapConfiguration LdapConfiguration => _configuration.GetLdapConfiguration(_redisEventsManager);
        public Welletec.Pilot.Server.Core.IADAttributesMappingManager IADAttributesMappingManager => _configuration.GetADAttributesMappingManager(_redisEventsManager);
        public Welletec.Pilot.Server.Config.IUrlHandlerConfiguration UrlHandlerConfiguration => _configuration.GetUrlHandlerConfiguration(_redisEventsManager);

        /// <summary>
        /// This host creates the connector, so it also releases it here.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)ReservationSettingsConnector).Dispose();
        }
    }

    class ServerPortsConfiguration : IServerPortsConfiguration
    {
        private readonly ServerParamaters _parameters;

        public ServerPortsConfiguration(ServerParamaters parameters)
        {
            // Null parameters are rejected up front, so the port accessors never dereference null.
            _parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
        }

        /// <summary>
        /// Setters write into the parameters object itself, so a change is visible to anything else
        /// holding that same object.
        /// </summary>
        public int HttpProtocolPort
        {
            get => _parameters.HttPort;
            set => _parameters.HttPort = value;
        }

        public int HttpsProtocolPort
        {
            get => _parameters.HttpsPort;
            set => _parameters.HttpsPort = value;
        }
    }
}
