using System;
using System.Threading.Tasks;
using log4net;
using Welletec.Pilot.Common.Connection;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// Owns the admin context of MyAdmin and keeps it connected through ConnectionManager: the
    /// first connection is awaited by the start, and each later one (after the connection was
    /// lost and restored) is announced as ConnectionRestored.
    /// </summary>
    public class AdminContextOwner : IAdminContextOwner, IConnnectionListener, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AdminContextOwner));

        private readonly ConnectionManager _connectionManager;
        private readonly TaskCompletionSource<bool> _firstConnection =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public AdminContextOwner(IConnectionSettingsStore connectionSettingsStore)
        {
            Context = new AdminContextWrapper(connectionSettingsStore);
            _connectionManager = new ConnectionManager(Context, this);
        }

        public AdminContextWrapper Context { get; private set; }

        public event EventHandler ConnectionRestored;

        /// <summary>
        /// Connects once; the task fails with the error of that attempt.
        /// </summary>
        public Task ConnectAsync()
        {
            _connectionManager.FirstConnectingAsync();
            return _firstConnection.Task;
        }

        public void Connected()
        {
            Logger.Info("Connected to the server");
            if (!_firstConnection.TrySetResult(true))
                ConnectionRestored?.Invoke(this, EventArgs.Empty);
        }

        public void Connecting()
        {
            Logger.Info("Connecting to the server");
        }

        public void Disconnected()
        {
            Logger.Info("Disconnected from the server");
        }

        public void ConnectionError(Exception e)
        {
            Logger.Error("Connection error", e);
            _firstConnection.TrySetException(e);
        }

        public void Dispose()
        {
            _connectionManager.Dispose();
        }
    }
}
