/*
 * Owns one storage connection and exposes connect, disconnect, status and thread-count controls
 * over it. Connection settings come from a settings file. On each successful connect, the old
 * storage is unsubscribed and stopped, and a new one is created and started. Messages raised by
 * the storage are re-raised from this object and logged. The constructor creates a storage at
 * once, so _serverStorage is never null for the other members.
 */
using System;
using System.Security;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimServer.Process.BimSettings;
using Welletec.Pilot.BimServer.Process.ConfigurationUpdater;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Updater.Interface;
using log4net;
using Welletec.Pilot.BimServer.Process.Updater;

namespace Welletec.Pilot.BimServer.Process
{
    public class BimServer : IBimServer
    {
        private readonly ILog _logger;
        private readonly UpdateControllerFactory _updateControllerFactory;
        /// <summary>
        /// Replaced on every ConnectCore that finds settings; the previous instance is stopped
        /// first.
        /// </summary>
        private ServerStorage _serverStorage;

        private void ConnectCore()
        {
            _logger.Info("Path to file - " + ConnectionSettingsReader.GetSettingsPath());
            var settings = ConnectionSettingsReader.Read();

            ConnectionCredentials creds;
            // Without a settings file, nothing is stopped or replaced; the missing file is only
            // reported and logged.
            if (settings != null)
            {
                creds = ConnectionCredentials.GetConnectionCredentials(settings.ConnectionParams);

                // The old storage is unsubscribed and stopped before its replacement starts, so
                // its messages are no longer forwarded.
                DisposeServerStorage();
                _serverStorage = CreateServerStorage();
                _serverStorage.Start(creds);
            }
            else
            {
                string msg = "File \"settings.xml\" not found";
                ConnectionStateMessage?.Invoke(this, msg);
                _logger.InfoFormat(msg);
            }
        }

        private ServerStorage CreateServerStorage()
        {
            var metadataChecker = new MetadataChecker();
            var processingContext = new ServerStorageProcessingContext(_logger);
            var ret = new ServerStorage(_logger, _updateControllerFactory, metadataChecker, processingContext);
            // This subscription is removed again in DisposeServerStorage.
            ret.ConnectionStateMessage += OnConnectionStateMessage;
            return ret;
        }

        private void DisposeServerStorage()
        {
            var storage = _serverStorage;
            storage.ConnectionStateMessage -= OnConnectionStateMessage;
            storage.Stop();
        }

        private void ChangeConnectionParams(string url, string login, SecureString pass)
        {
            var settings = new Settings
            {
                ConnectionParams =
                {
                   Server = url,
                   UserName = login,
                   Password = pass
                },
                Version = ConfigurationUpdater.ConfigurationUpdater.GetLatestVersion()
            };

            // Connect(url, login, pass) depends on this save, because ConnectCore reads
            // credentials from the settings file and not from the method arguments.
            ConnectionSettingsReader.Save(settings);
        }

        public void Connect()
        {
            // When online, it only reports that fact; any other state rebuilds the storage through
            // ConnectCore.
            if (_serverStorage.GetConnectionState() == Welletec.Pilot.Core.ConnectionState.Online)
                ConnectionStateMessage?.Invoke(this, "Pilot-BIM-Server is already connected to Pilot-Server");
            else
                ConnectCore();
        }

        public void Connect(string url, string login, SecureString pass)
        {
            _serverStorage.Stop();

            // The log entry includes the url and login but not the password.
            _logger.Info($"update connect password. url - {url}. login - {login}.");
            ChangeConnectionParams(url, login, pass);

            Connect();
        }

        public void UpdateRabbitMqParams(string hostName, int port, string username, string pass)
        {
            _serverStorage.Stop();
            _logger.Info("Updated rabbit mq connections params");
            // The parameters are applied to the current storage instance between Stop and Connect.
            _serverStorage.SetRabbitMqConnection(hostName, port, username, pass);

            Connect();
        }

        public void Disconnect()
        {
            if (_serverStorage.GetConnectionState() == Welletec.Pilot.Core.ConnectionState.Offline)
                ConnectionStateMessage?.Invoke(this, "Pilot-BIM-Server is already offline");
            else
            {
                // After disconnecting, the stopped storage stays referenced, so status and
                // thread-count calls still reach it.
                DisposeServerStorage();
                ConnectionStateMessage?.Invoke(this, "Pilot-BIM-Server is offline");
            }
        }

        /// <summary>
        /// Текущий статус подключения сервиса: подключен или нет.
        /// </summary>
        public string GetStatus()
        {
            // Returns the enum name of the connection state, such as "Online" or "Offline".
            return _serverStorage.GetConnectionState().ToString();
        }

        public void SetThreadsCount(int count)
        {
            _serverStorage.SetThreadsCount(count);
        }

        public int GetThreadsCount()
        {
            return _serverStorage.GetThreadsCount();
        }

        public int GetCollisionDetectorThreadsCount()
        {
            return _serverStorage.GetCollisionDetectorThreadsCount();
        }

        public void SetCollisionDetectorThreadsCount(int count)
        {
            _serverStorage.SetCollisionDetectorThreadsCount(count);
        }

        public event EventHandler<string> ConnectionStateMessage;

        private void OnConnectionStateMessage(object sender, string message)
        {
            // Re-raised with this object as the sender, so subscribers never see the storage
            // instance.
            ConnectionStateMessage?.Invoke(this, message);
            _logger.Info(message);
        }

        public void Dispose()
        {
            // The update controller factory is disposed before the storage is unsubscribed and
            // stopped.
            _updateControllerFactory?.Dispose();
            DisposeServerStorage();
        }

        public BimServer(ILog logger, IServerUpdater serverUpdater)
        {
            _logger = logger;
            _updateControllerFactory = new UpdateControllerFactory(serverUpdater);
            _serverStorage = CreateServerStorage();
        }
    }
}
