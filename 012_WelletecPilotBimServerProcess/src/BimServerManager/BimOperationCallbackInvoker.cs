/*
 * Wraps a server log writer so that every operation update is followed by a change notification,
 * and hands disposal on to the wrapped writer.
 */
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.ServerOperations;

namespace Welletec.Pilot.BimServer.Process.BimServerManager
{
    public class BimOperationCallbackInvoker : IServerLogDatabaseWriter
    {
        private readonly IServerLogDatabaseWriter _writer;
        private readonly IBimOperationsCallback _callback;
        public BimOperationCallbackInvoker(IServerLogDatabaseWriter writer, IBimOperationsCallback callback)
        {
            _writer = writer;
            _callback = callback;
        }
        public void UpdateServerOperation(ServerOperation serverOperation)
        {
            // The finally block raises OnServerOperationsChanged even when the inner write throws,
            // so listeners are notified while the exception still propagates.
            try
            {
                _writer.UpdateServerOperation(serverOperation);
            }
            finally
            {
                _callback.OnServerOperationsChanged();
            }
        }

        public void Dispose()
        {
            _writer.Dispose();
        }
    }
}
