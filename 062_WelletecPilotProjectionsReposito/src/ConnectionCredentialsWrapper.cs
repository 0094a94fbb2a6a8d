/*
 * Adapts a ConnectionCredentials object to IConnectionCredentials by passing the connection-string
 * request straight to it.
 */
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class ConnectionCredentialsWrapper : IConnectionCredentials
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
