/*
 * Keeps a server connection alive by driving a connector and reporting each state change to a
 * listener. FirstConnectingAsync makes a single attempt on a long-running task; once connected, a
 * Faulted event from the connector tears the connection down and starts a background loop that
 * retries every ReconnectTimeout milliseconds. The _isConnected flag is shared by that loop and
 * CheckConnected. Dispose disconnects and cancels the token that ends the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.MyAdmin
{
    class ConnectionManager : IDisposable
    {
        private readonly IConnector _connector;
        private readonly IConnnectionListener _connectionListener;
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        private bool _isConnected;

        public ConnectionManager(IConnector connector, IConnnectionListener connectionListener)
        {
            if (connector == null)
                throw new ArgumentNullException("connector");
            if (connectionListener == null)
                throw new ArgumentNullException("connectionListener");

            _connector = connector;
            _connectionListener = connectionListener;

            // Milliseconds slept between reconnect attempts.
            ReconnectTimeout = 5000;
        }

        public int ReconnectTimeout { get; set; }

        public void FirstConnectingAsync()
        {
            _connectionListener.Connecting();

            // If this first attempt fails, the error is reported and the connector disconnected,
            // but no retry loop starts; retries begin only after a Faulted event.
            Task.Factory.StartNew(()=>
                                      {
                                          try
                                          {
                                              Connect();
                                          }
                                          catch (Exception exc)
                                          {
                                              _connectionListener.ConnectionError(exc);
                                              Disconnect();
                                          }
                                      }, TaskCreationOptions.LongRunning);
        }

        private void ConnectAsync()
        {
            // The token stops the task from starting if Dispose has already cancelled it.
            Task.Factory.StartNew(() => ConnectionProcess(), _cancellationTokenSource.Token);
        }

        private void ConnectionProcess()
        {
            while (!_isConnected)
            {
                try
                {
                    Connect();
                }
                catch (Exception exc)
                {
                    _connectionListener.ConnectionError(exc);
                    Disconnect();
                }
                
                if (!_isConnected)
                    Thread.Sleep(ReconnectTimeout);
                // Cancellation is checked only after the sleep, so Dispose can take up to one
                // ReconnectTimeout to end the loop.
                if (_cancellationTokenSource.Token.IsCancellationRequested)
                    return;
            }
        }

        private void Connect()
        {
            // Each attempt subscribes again; Disconnect unsubscribes, so failed attempts do not
            // pile up handlers.
            _connector.Faulted += ConnectorFaulted;
            _connector.Connect();
            _isConnected = true;
            _connectionListener.Connected();
        }

        private void ConnectorFaulted(object sender, FaultedEventArgs eventArgs)
        {
            if (eventArgs.FaultException != null)
            {
                _connectionListener.ConnectionError(eventArgs.FaultException);
            }
            _connectionListener.Disconnected();
            Disconnect();
            // Runs on a new task, so the connector's event handler returns without waiting for
            // reconnection.
            ConnectAsync();
        }

        /// <summary>
        /// Throws a TransportException while there is no connection (before the first one, or
        /// after a fault until the next), so a request fails before it is sent.
        /// </summary>
        public void CheckConnected()
        {
            if (!_isConnected)
                throw new Transport.TransportException("There is no connection to the server.");
        }

        public void Disconnect()
        {
            try
            {
                // Cleared first so CheckConnected fails even if the connector's Disconnect throws;
                // such errors go to the listener and are not rethrown.
                _isConnected = false;
                _connector.Faulted -= ConnectorFaulted;
                _connector.Disconnect();
            }
            catch (Exception exc)
            {
                _connectionListener.ConnectionError(exc);
            }
            
        }

        public void Dispose()
        {
            Disconnect();
            _cancellationTokenSource.Cancel();
        }
    }

    public interface IConnector
    {
        void Connect();
        void Disconnect();
        event EventHandler<FaultedEventArgs> Faulted;
    }

    public interface IConnnectionListener
    {
        void Connected();
        void Connecting();
        void Disconnected();
        void ConnectionError(Exception e);
    }
}
