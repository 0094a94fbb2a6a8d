/*
 * Connects to a Pilot server on a separate thread and reports each stage to subscribers on the
 * dispatcher captured when the manager was built. The constructor prepares credentials and an HTTP
 * client. StartConnectingAsync runs Connect, which connects the client, obtains the import API and
 * authorizes as root. Only after that does it publish the API and a RemoteFileSystem wrapper
 * around it. ConnectionStateChange reports Connecting first, then either Connected or Disconnected
 * with the exception. ServerApi and RemoteFileSystem stay null until a connection succeeds, so
 * callers should read them after the Connected event.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;
using System.Security;
using Welletec.Pilot.Controls;

namespace Welletec.Pilot.Converter
{
    public class ConnectionManager
    {
        /// <summary>
        /// Message handed to subscribers when the server rejects the client version.
        /// </summary>
        private const string VERSION_ERROR_STRING = "Для конвертирования базы данных из ЛОЦМАН:ПГС в Pilot, используйте Pilot-Server версии 19.21.0.28918. Скачать дистрибутив можно по ссылке: https://downloads.example/release/Pilot-Server-setup_19.21.0.28918.zip.";

        private readonly HttpPilotClient _httpClient;
        private readonly ConnectionCredentials _credentials;
        /// <summary>
        /// Captured in the constructor, so every state event is delivered on the thread that
        /// created the manager. Invoke makes the connecting thread wait until the handlers have run
        /// there.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private IImportApi _serverApi;
        private IRemoteFileSystem _remoteFileSystem;

        public event EventHandler<ConnectionStateEventArgs> ConnectionStateChange;

        public ConnectionManager(string serverUrl, string userName, string password)
        {
            // The server URL is lowercased before the credentials and connection string are built
            // from it. The plain password is held only as a SecureString from here on.
            _credentials = ConnectionCredentials.GetConnectionCredentials(serverUrl.ToLower(), userName,
                SecureStringEx.ConvertToSecureString(password));
            _httpClient =
                new HttpPilotClient(_credentials.GetConnectionString(),
                    _credentials.GetConnectionProxy());
        }

        public bool IsConnected { get; private set; }
        public IImportApi ServerApi
        {
            get { return _serverApi; }
        }

        public IRemoteFileSystem RemoteFileSystem
        {
            get { return _remoteFileSystem; }
        }

        public void StartConnectingAsync()
        {
            // A foreground thread named after the class, so the process stays alive until Connect
            // returns.
            new Thread(Connect) { Name = GetType().Name }.Start();
        }

        private void Connect()
        {
            OnConnecting();
            // Declared outside the try block so that each catch can tell whether the import API
            // was obtained. Disconnect is called only in that case.
            IImportApi api = null;
            try
            {
                _httpClient.Connect(true);
                api = _httpClient.GetImportApi();
                // The SecureString is turned back into a plain string only to be AES-encrypted
                // before it is sent.
                api.RootAuthorize(_credentials.Username,
                    SecureStringEx.ConvertToUnsecureString(_credentials.Password).EncryptAes(), _credentials.UseWindowsAuth);
                // Published only after authorization succeeds, so a failed attempt leaves both
                // properties unchanged.
                _serverApi = api;
                _remoteFileSystem = new RemoteFileSystem(_serverApi);
            }
            catch (TransportException ex)
            {
                if (api != null)
                    _httpClient.Disconnect();
                OnDisconnected(ex);
                return;
            }
            catch (ArgumentNullException ex)
            {
                if (api != null)
                    _httpClient.Disconnect();
                OnDisconnected(ex);
                return;
            }
            catch (VersionMatchException ex)
            {
                if (api != null)
                    _httpClient.Disconnect();
                // Wrapped in a TransportException with the fixed message, so subscribers get the
                // instructions instead of the raw version error.
                OnDisconnected(new TransportException(VERSION_ERROR_STRING, ex));
                return;
            }
            catch (Exception ex)
            {
                if (api != null)
                    _httpClient.Disconnect();
                OnDisconnected(ex);
                return;
            }

            // Reached only when every step in the try block completed without throwing.
            OnConnected();
        }

        private void OnConnected()
        {
            // Set before the event so handlers already see the new value.
            IsConnected = true;
            var eventArgs = new ConnectionStateEventArgs(ConnectionState.Connected);
            if (ConnectionStateChange != null)
                _dispatcher.Invoke((Action) (() => ConnectionStateChange(this, eventArgs)));
        }

        private void OnConnecting()
        {
            var eventArgs = new ConnectionStateEventArgs(ConnectionState.Connecting);
            if (ConnectionStateChange != null)
                _dispatcher.Invoke((Action) (() => ConnectionStateChange(this, eventArgs)));
        }

        /// <summary>
        /// Carries the failure to subscribers through the event args. IsConnected is cleared first.
        /// </summary>
        private void OnDisconnected(Exception ex)
        {
            IsConnected = false;
            var eventArgs = new ConnectionStateEventArgs(ConnectionState.Disconnected, ex);
            if (ConnectionStateChange != null)
                _dispatcher.Invoke((Action) (() => ConnectionStateChange(this, eventArgs)));
        }
    }

    /// <summary>
    /// Implements IRemoteFileSystem by forwarding each call unchanged to the import API it was
    /// created with.
    /// </summary>
    class RemoteFileSystem : IRemoteFileSystem
    {
        private readonly IImportApi _importApi;

        public RemoteFileSystem(IImportApi importApi)
        {
            _importApi = importApi;
        }
        
        public System.Collections.Generic.IEnumerable<FileSystemNode> GetFileSystemNodes(FileSystemNode parent, string fileExtensionFilter,
            bool showNetworkFolders)
        {
            return _importApi.GetFileSystemNodes(parent, fileExtensionFilter, showNetworkFolders);
        }

        public void RenameFolder(string oldPath, string newPath)
        {
            _importApi.RenameFolder(oldPath, newPath);
        }

        public void DeleteFolder(string path)
        {
            _importApi.DeleteFolder(path);
        }

        public void CreateFolder(string path)
        {
            _importApi.CreateFolder(path);
        }
    }
}
