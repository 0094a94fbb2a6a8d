/*
 * Builds an HTTP update client from the connection string and proxy taken from the credentials,
 * and connects it in the constructor. Server update APIs are handed out from that one client.
 * Disposal disconnects the client before disposing it.
 */
using System;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.BimServer.Process.Updater
{
    class ServerUpdateApiProvider : IServerUpdateApiProvider, IDisposable
    {
        private readonly HttpPilotUpdateClient _client;

        public ServerUpdateApiProvider(ConnectionCredentials credentials)
        {
            var proxy = credentials.GetConnectionProxy();
            var connectionString = credentials.GetConnectionString();
            _client = new HttpPilotUpdateClient(connectionString, proxy);
            _client.Connect(true);
        }

        public IServerUpdateApi GetServerUpdateApi(IServerUpdateCallback callback)
        {
            return _client.GetServerUpdateApi(callback);
        }

        public void Dispose()
        {
            _client?.Disconnect();
            _client?.Dispose();
        }
    }
}
