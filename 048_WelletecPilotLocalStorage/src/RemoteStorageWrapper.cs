/*
 * Builds the remote storage stack: a RemoteStorageConnector and a RemoteStorage share one
 * storage-listener holder, and a RemoteStorageThread queues calls to them. RemoteStorage is
 * registered for server callbacks, while callers reach it only through the thread, exposed as
 * RemoteStorage and wrapped by RemoteLicense. The listener setters assign the Listener property of
 * holders created before construction. Components built in the constructor therefore reach
 * listeners set later. Lifecycle calls forward to the thread, and ConnectionLost routes to
 * ConnectorFaulted.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;
using log4net;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.LocalStorage
{
    class RemoteStorageWrapper : IRemoteStorageWrapper, IConnectionLostListener
    {
        private readonly RemoteStorageThread _remoteStorageThread;
        private readonly IRemoteStorage _remoteStorageLogger;
        private readonly IRemoteLicense _remoteLicenseLogger;
        /// <summary>
        /// The same instance goes to the connector and the storage, so one RemoteStorageListener
        /// assignment reaches both.
        /// </summary>
        private readonly NullableRemoteStorageListener _remoteStorageListener = new NullableRemoteStorageListener();
        private readonly NullableConnectionListener _connectionListener = new NullableConnectionListener();
        private readonly NullableExceptionListener _exceptionListener = new NullableExceptionListener();

        public RemoteStorageWrapper(
            IServerApi serverApi,
            IAuthenticationAsyncApi authenticationApi,
            IConnector connector,
            ICallbackRegistration callbackRegistration,
            IExternalTasksAsyncApi externalTasksAsyncApi,
            ILicenseInfoListener licenseInfoListener,
            int reconnectTimeout = 5000)
        {
            var storageConnector = new RemoteStorageConnector(serverApi, connector, _remoteStorageListener);
            var remoteStorage = new RemoteStorage(serverApi, authenticationApi, externalTasksAsyncApi, _remoteStorageListener, licenseInfoListener);
            // reconnectTimeout, 5000 by default, is passed to Thread.Sleep and so counts
            // milliseconds.
            _remoteStorageThread = new RemoteStorageThread(_exceptionListener, _connectionListener, remoteStorage, storageConnector, reconnectTimeout);

            callbackRegistration.RegisterServerCallback(remoteStorage);

            // Calls made through RemoteStorage and RemoteLicense pass through the queues, not
            // straight to remoteStorage.
            _remoteStorageLogger = _remoteStorageThread;
            var state = new RemoteLicense(_remoteStorageLogger);
            _remoteLicenseLogger = state;
        }

        public void Start()
        {
            _remoteStorageThread.Start();
        }

        public void Restart()
        {
            _remoteStorageThread.Restart();
        }

        public void Stop()
        {
            _remoteStorageThread.Stop();
        }

        public void ForceOffline()
        {
            _remoteStorageThread.ForceOffline();
        }

        public void BreakConnection()
        {
            _remoteStorageThread.BreakConnection();
        }

        public void RestoreConnection()
        {
            _remoteStorageThread.RestoreConnection();
        }

        public IRemoteLicense RemoteLicense { get { return _remoteLicenseLogger; } }

        public IRemoteStorage RemoteStorage { get { return _remoteStorageLogger; } }

        public IRemoteStorageListener RemoteStorageListener { set { _remoteStorageListener.Listener = value; } }

        public IExceptionListener ExceptionListener { set { _exceptionListener.Listener = value; } }

        public IConnectionListenerInvoker ConnectionListener { set { _connectionListener.Listener = value; } }

        /// <summary>
        /// With ex null, ConnectorFaulted skips HandleError but still disconnects and wakes the
        /// fast worker.
        /// </summary>
        public void ConnectionLost(Exception ex = null) => _remoteStorageThread.ConnectorFaulted(ex);
    }
}
