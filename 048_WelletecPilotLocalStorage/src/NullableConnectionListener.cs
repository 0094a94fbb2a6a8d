/*
 * Stands in for a connection listener that may be absent or replaced. Each call is forwarded to
 * the current inner listener, or does nothing when there is none, and the inner listener's events
 * are re-raised with this wrapper as the sender.
 */
using System;
using Welletec.Pilot.Common.Connection;

namespace Welletec.Pilot.LocalStorage
{
    public class NullableConnectionListener : IConnectionListenerInvoker
    {
        private IConnectionListenerInvoker _listener;

        public IConnectionListenerInvoker Listener
        {
            get => _listener;
            // Unsubscribes from the old listener before subscribing to the new one, so events from
            // a replaced listener stop arriving. Assigning the same instance again still leaves
            // exactly one subscription. Assigning null detaches the listener.
            set
            {
                var previous = _listener;
                if (previous != null)
                {
                    previous.ConnectionStateChanged -= OnConnectionStateChanged;
                    previous.ConnectionSessionChanged -= HandleConnectionSessionChanged;
                }
                var newListener = value;
                if (newListener != null)
                {
                    newListener.ConnectionStateChanged += OnConnectionStateChanged;
                    newListener.ConnectionSessionChanged += HandleConnectionSessionChanged;
                }
                _listener = newListener;
            }
        }

        /// <summary>
        /// Reports offline whenever no listener is set.
        /// </summary>
        public bool IsOnline => _listener != null && _listener.IsOnline;

        public void Connecting()
        {
            Listener?.Connecting();
        }

        public void Connected()
        {
            Listener?.Connected();
        }

        public void Disconnected(Exception ex)
        {
            Listener?.Disconnected(ex);
        }

        public void ConnectionError(Exception e)
        {
            Listener?.ConnectionError(e);
        }

        public void RaiseConnectionSessionChanged()
        {
            Listener?.RaiseConnectionSessionChanged();
        }

        /// <summary>
        /// Re-raises with this as the sender, so subscribers attach once to the wrapper and keep
        /// receiving events across listener swaps.
        /// </summary>
        private void OnConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            ConnectionStateChanged?.Invoke(this, e);
        }

        private void HandleConnectionSessionChanged(object sender, System.EventArgs e)
        {
            ConnectionSessionChanged?.Invoke(this, e);
        }

        public event EventHandler<ConnectionStateEventArgs> ConnectionStateChanged;
        public event EventHandler ConnectionSessionChanged;
    }
}
