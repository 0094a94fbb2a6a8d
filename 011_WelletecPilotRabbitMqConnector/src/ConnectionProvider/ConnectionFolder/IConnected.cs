using System.Threading.Tasks;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.RabbitMqConnector.ConnectionProvider.Remote;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.RabbitMqConnector.ConnectionProvider.ConnectionFolder
{
    /// <summary>
    /// Told when the connection to the document server is up, with the server api to work with,
    /// or when connecting or working failed.
    /// </summary>
    public interface IConnected
    {
        Task OnConnectedAsync(RemoteApi remoteApi, ConnectionCredentials credentials);

        Task OnErrorAsync(ConnectionCredentials credentials, string message);
    }
}
