using System;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// The connection state for extensions: whether the client is online now, and each later
    /// change of it.
    /// </summary>
    public class PluginConnectionStateProvider : IConnectionStateProvider
    {
        private readonly IConnectionListener _connectionListener;

        public PluginConnectionStateProvider(IConnectionListener connectionListener)
        {
            _connectionListener = connectionListener;
        }

        public bool IsOnline()
        {
            return _connectionListener.IsOnline;
        }

        public IObservable<bool> Subscribe()
        {
            return new ObservableConnectionState(_connectionListener);
        }
    }
}
