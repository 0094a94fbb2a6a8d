/*
 * Holds the serializable settings shape that is loaded and saved for the connection: a version
 * number plus the server connection parameters.
 */
using System;
using Welletec.Pilot.Common.Connection;

namespace Welletec.Pilot.RabbitMqConnector.ConnectionProvider.Settings
{
    [Serializable]
    public class ConnectionSettings
    {
        public int Version;

        public ConnectionSettings()
        {
            // Created here so nested object initializers can set parameters without assigning a
            // new instance.
            ConnectionParams = new ServerConnectionParams();
        }

        public ServerConnectionParams ConnectionParams { get; set; }
    }

    [Serializable]
    public class ServerConnectionParams : ConnectionParams
    {
        public ServerConnectionParams()
        {
        }

        /// <summary>
        /// Copies the seven listed base properties one by one from an existing parameter set.
        /// </summary>
        public ServerConnectionParams(ConnectionParams @params)
        {
            Proxy = @params.Proxy;
            NeedSavePassword = @params.NeedSavePassword;
            UserName = @params.UserName;
            Password = @params.Password;
            Server = @params.Server;
            DefaultAuthTab = @params.DefaultAuthTab;
            UseOidc = @params.UseOidc;
        }
    }
}
