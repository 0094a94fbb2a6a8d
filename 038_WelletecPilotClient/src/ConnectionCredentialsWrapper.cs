/*
 * Adapts a server API ConnectionCredentials object to the projections repository's
 * IConnectionCredentials interface by passing connection string requests straight through to it.
 */
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.Client
{
    class ConnectionCredentialsWrapper : Pilot.ProjectionsRepository.IConnectionCredentials
    {
        private readonly ConnectionCredentials _credentials;

        public ConnectionCredentialsWrapper(ConnectionCredentials credentials)
        {
            _credentials = credentials;
        }


        public string GetConnectionString()
        {
            return _credentials.GetConnectionString();
        }
    }
}
