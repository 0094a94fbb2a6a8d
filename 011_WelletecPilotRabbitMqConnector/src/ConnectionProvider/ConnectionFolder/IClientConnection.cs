using System;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Server.Api;
using ConnectionState = Welletec.Pilot.Core.ConnectionState;

namespace Welletec.Pilot.RabbitMqConnector.ConnectionProvider.ConnectionFolder
{
    /// <summary>
    /// One connection to the document server at a time: Start connects with the credentials
    /// unless already online, Stop disconnects.
    /// </summary>
    internal interface IClientConnection : IDisposable
    {
        event EventHandler<string> ConnectionStateMessage;

        ConnectionState GetConnectionState();

        Task<bool> Start(ConnectionCredentials credentials, int licenseCode, bool useConnectionLoop, string identityName);

        void Stop();
    }
}
