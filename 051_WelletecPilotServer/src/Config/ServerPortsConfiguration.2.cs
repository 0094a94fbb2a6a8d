/*
 * Exposes the HTTP and HTTPS port settings as a live view over one ServerParamaters object;
 * getters and setters go straight to it, so changes are shared with anyone else holding that
 * object.
 */
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Config
{
    class ServerPortsConfiguration : IServerPortsConfiguration
    {
        readonly ServerParamaters _parameters;
        public ServerPortsConfiguration(ServerParamaters parameters)
        {
            _parameters = parameters ?? throw new System.ArgumentNullException(nameof(parameters));
        }

        public int HttpProtocolPort
        {
            get { return _parameters.HttPort; }

            set { _parameters.HttPort = value; }
        }
        
        public int HttpsProtocolPort 
        {
            get { return _parameters.HttpsPort; }

            set { _parameters.HttpsPort = value; }
        }
    }
}
