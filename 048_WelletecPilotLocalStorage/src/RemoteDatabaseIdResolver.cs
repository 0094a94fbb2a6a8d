using System;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api;
using log4net;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// Finds which database and person the credentials name, so the local storage can open the
    /// right cache. On its own thread it asks the server (a short session of its own); while the
    /// server cannot be reached it uses what the database resolver remembers from an earlier run
    /// and tells the listener it is offline, and otherwise retries after the reconnect timeout.
    /// An error a new connection cannot cure (a refused login) is reported and ends the attempts.
    /// The listener hears once.
    /// </summary>
    class RemoteDatabaseIdResolver : IRemoteDatabaseIdResolver
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RemoteDatabaseIdResolver));

        private readonly ConnectionCredentials _credentials;
        private readonly IRemoteConnectionListener _remoteConnectionListener;
        private readonly IConnectionListenerInvoker _connectionListener;
        private readonly IExceptionListener _exceptionListener;
        private readonly IDatabaseResolver _databaseResolver;
        private readonly IConnectionSettingsStore _connectionSettingsStore;
        private readonly int _reconnectTimeout;
        private readonly ManualResetEventSlim _stopped = new ManualResetEventSlim();
        private volatile bool _forceOffline;
        private Thread _thread;

        public RemoteDatabaseIdResolver(ConnectionCredentials credentials, IRemoteConnectionListener remoteConnectionListener, IConnectionListenerInvoker connectionListener,
            IExceptionListener exceptionListener, IDatabaseResolver databaseResolver, IConnectionSettingsStore connectionSettingsStore, int reconnectTimeout)
        {
            _credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
            _remoteConnectionListener = remoteConnectionListener ?? throw new ArgumentNullException(nameof(remoteConnectionListener));
            _connectionListener = connectionListener;
            _exceptionListener = exceptionListener;
            _databaseResolver = databaseResolver ?? throw new ArgumentNullException(nameof(databaseResolver));
            _connectionSettingsStore = connectionSettingsStore;
            _reconnectTimeout = reconnectTimeout;
        }

        public void Start()
        {
            _thread = new Thread(Resolve) { IsBackground = true, Name = GetType().Name };
            _thread.Start();
        }

        public void Stop()
        {
            _stopped.Set();
        }

        /// <summary>
        /// Stops asking the server; the next attempt resolves from what is remembered.
        /// </summary>
        public void ForceOffline()
        {
            _forceOffline = true;
        }

        private void Resolve()
        {
            while (!_stopped.IsSet)
            {
                if (!_forceOffline)
                {
                    try
                    {
                        var info = GetFromServer();
                        if (!_stopped.IsSet)
                            _remoteConnectionListener.Connected(info, true);
                        return;
                    }
                    catch (Exception e) when (e.ReconnectCouldHelp())
                    {
                        Logger.Info("The server is not reachable: " + e.Message);
                        _connectionListener?.ConnectionError(e);
                    }
                    catch (Exception e)
                    {
                        Logger.Error("The database can not be resolved", e);
                        _connectionListener?.ConnectionError(e);
                        _exceptionListener?.HandleError(e);
                        return;
                    }
                }

                var remembered = GetRemembered();
                if (remembered != null)
                {
                    if (!_stopped.IsSet)
                        _remoteConnectionListener.Connected(remembered, false);
                    return;
                }

                _stopped.Wait(_reconnectTimeout);
            }
        }

        private DDatabaseInfo GetFromServer()
        {
            using (var client = new HttpPilotClient(_credentials.GetConnectionString(), _credentials.GetConnectionProxy()))
            {
                if (_connectionSettingsStore != null)
                    client.AcceptConnectionSettingsStore(_connectionSettingsStore);
                client.Connect();
                try
                {
                    var authenticationApi = client.GetAuthenticationAsyncApi();
                    AuthHelper.SspiHandshakeIfNeededAsync(authenticationApi, _credentials).GetAwaiter().GetResult();
                    var protectedPassword = _credentials.Password.ConvertToUnsecureString().EncryptAes();
                    return authenticationApi.GetDatabaseInfoAsync(_credentials.DatabaseName, _credentials.Username, protectedPassword).GetAwaiter().GetResult();
                }
                finally
                {
                    client.Disconnect();
                }
            }
        }

        /// <summary>
        /// The database and person an earlier online run recorded for these addresses; null when
        /// there is none (or the local cache can not tell).
        /// </summary>
        private DDatabaseInfo GetRemembered()
        {
            try
            {
                var databaseId = _databaseResolver.GetDatabaseId(_credentials.ServerUrl.ToString());
                if (databaseId == Guid.Empty)
                    return null;
                var personId = _databaseResolver.GetPersonId(_credentials.PersonUrl.ToString());
                return new DDatabaseInfo { DatabaseId = databaseId, Person = new DPerson { Id = personId } };
            }
            catch (Exception e)
            {
                Logger.Info("No local database is known for " + _credentials.ServerUrl + ": " + e.Message);
                return null;
            }
        }
    }
}
