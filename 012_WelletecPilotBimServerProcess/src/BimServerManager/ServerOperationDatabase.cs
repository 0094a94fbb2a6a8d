/*
 * Chooses where the server operation log is stored. When the message queue configuration is
 * present and initialized, reads and writes go through the external tasks API; otherwise both use
 * a local log database file. The chosen reader and writer are handed out and disposed together.
 */
using Welletec.Pilot.BimConverters.Core.ExternalQueue;
using Welletec.Pilot.BimServer.Process.ServerOperations;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.BimServer.Process.BimServerManager
{
    class ServerOperationDatabase : IServerOperationDatabase
    {
        private readonly IServerLogDatabaseWriter _writer;
        private readonly IServerLogDatabaseReader _reader;

        public ServerOperationDatabase(string logDatabaseFilename, IExternalTasksAsyncApi externalTasksAsyncApi, BimRabbitMqConfig rabbitMqConfig)
        {
            // A null configuration counts as not initialized, so file-based storage becomes the
            // fallback.
            if (rabbitMqConfig?.IsInitialized == true)
            {
                _writer = new ServerLogExternalTaskWriter(externalTasksAsyncApi);
                _reader = new ServerLogExternalTaskReader(externalTasksAsyncApi);
                return;
            }
            _writer = new ServerLogDatabaseWriter(logDatabaseFilename);
            _reader = new ServerLogDatabaseReader(logDatabaseFilename);
        }

        public IServerLogDatabaseReader GetReader()
        {
            return _reader;
        }

        public IServerLogDatabaseWriter GetWriter()
        {
            return _writer;
        }

        public void Dispose()
        {
            _writer?.Dispose();
            _reader?.Dispose();
        }
    }
}
