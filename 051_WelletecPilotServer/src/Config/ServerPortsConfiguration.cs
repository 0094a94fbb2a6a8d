/*
 * Exposes the HTTP and HTTPS ports of a ServerParamaters instance as read-write properties that
 * pass straight through to it, so changes go into that shared instance.
 */
using System;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Config
{
    class ServerPortsConfiguration : IServerPortsConfiguration
    {
        private readonly ServerParamaters _parameters;

        public ServerPortsConfiguration(ServerParamaters parameters)
        {
            // A null parameters object fails here, when the object is built, rather than later
            // when a port is used.
            _parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
        }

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
