using System;
using System.Security;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Server.Api;
using ConnectionState = Welletec.Pilot.Core.ConnectionState;

namespace Welletec.Pilot.RabbitMqConnector.ConnectionProvider.ConnectionFolder
{
    /// <summary>
    /// Connects to the document server from the saved settings or from given credentials, and
    /// reports each state change as a message.
    /// </summary>
    public interface IConnectionClient : IDisposable
    {
        event EventHandler<ConnectionStateEventArgs> ConnectionStateMessage;

        Task Connect(int licenseCode);

        Task Connect(string url, string login, SecureString pass, int licenseCode);

        ConnectionCredentials GetConnectionCredentials();

        void Disconnect();

        ConnectionState GetStatus();
    }
}
