using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RabbitMqConnector;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.ExternalTasks.Service;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// Runs the RabbitMQ connector against a real broker (.ci/rabbitmq starts one) the way the server
    /// joins it: a database's external-task service (as Database builds it, on the queue manager
    /// DatabaseFactory opens from the configured RabbitConfig) stores a task in PostgreSQL
    /// (.ci/postgres) and publishes it; a worker's listener queue from the same connector receives it
    /// and then its cancellation. The test's task type names its own queue, which is deleted after.
    /// </summary>
    public sealed class RabbitMqExternalTasksTests : IAsyncLifetime
    {
        private static readonly Uri Broker = new Uri(
            Environment.GetEnvironmentVariable("PILOT_TEST_RABBITMQ") is { Length: > 0 } fromEnv
                ? fromEnv
                : "amqp://guest:guest@127.0.0.1:5672");

        private static readonly string PgServer =
            Environment.GetEnvironmentVariable("PILOT_TEST_PG") is { Length: > 0 } fromEnv
                ? fromEnv
                : "Host=127.0.0.1;Port=5432;Username=pilot;Password=pilot;Database=postgres";

        private readonly string _database = "pilot_test_" + Guid.NewGuid().ToString("N");
        private readonly string _taskType = "pilot_test_" + Guid.NewGuid().ToString("N");
        private NpgsqlDataSource _dataSource;
        private IServerStoragePool _storagePool;
        private RabbitExternalTasksQueueManager _server;
        private RabbitExternalTasksQueueManager _worker;

        private sealed class Listener : IExternalTasksListener
        {
            public readonly TaskCompletionSource<DExternalTask> Received = new(TaskCreationOptions.RunContinuationsAsynchronously);
            public readonly TaskCompletionSource<Guid> Cancelled = new(TaskCreationOptions.RunContinuationsAsynchronously);

            public Task<bool> ExternalTaskReceivedAsync(DExternalTask externalTask)
            {
                Received.TrySetResult(externalTask);
                return Task.FromResult(true);
            }

            public Task CancelReceivedAsync(Guid taskId)
            {
                Cancelled.TrySetResult(taskId);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Opens the queue manager from a RabbitConfig as DatabaseFactory does: the stored password
        /// is encrypted and decrypted just before connecting.
        /// </summary>
        private static Task<RabbitExternalTasksQueueManager> ConnectAsync()
        {
            var credentials = Broker.UserInfo.Split(':', 2);
            var config = new RabbitConfig
            {
                HostName = Broker.Host,
                Port = Broker.IsDefaultPort ? 5672 : Broker.Port,
                UserName = Uri.UnescapeDataString(credentials[0]),
                EncryptedPassword = Uri.UnescapeDataString(credentials[1]).EncryptAes()
            };
            return RabbitExternalTasksQueueManager.CreateAsync(config.UserName, AesEx.DecryptAes(config.EncryptedPassword), config.HostName, config.Port);
        }

        private string DatabaseConnectionString =>
            new NpgsqlConnectionStringBuilder(PgServer) { Database = _database }.ToString();

        /// <summary>
        /// A new database with the server's schema, started as DatabaseManager starts it, and its
        /// storage pool as ServerStorageFactory builds it.
        /// </summary>
        public async Task InitializeAsync()
        {
            var owner = new NpgsqlConnectionStringBuilder(PgServer).Username;
            await using (var server = new NpgsqlConnection(PgServer))
            {
                await server.OpenAsync();
                using var creator = new DatabaseCreator(server);
                await creator.CreateAsync(_database, owner);
            }
            await using (var connection = new NpgsqlConnection(DatabaseConnectionString))
            {
                await connection.OpenAsync();
                using var schemaCreator = new DatabaseSchemaCreator(connection);
                await schemaCreator.CreateSchemaAsync(owner, DatabaseSchemaCreator.SCHEMA_FULL_NAME);
            }
            var connectionData = new PgConnectionData
            {
                PgConnectionString = ConnectionSettings.GetPgConnectionString(DatabaseConnectionString),
                DatabaseName = _database
            };
            using (var updater = new PgDatabaseUpdater(connectionData, () => { }, new List<IFileArchiveParameter>(), new Version(26, 1, 0, 0), new LockDatabaseCommandFactory()))
            {
                updater.PrepareDatabase();
                updater.Update(Guid.NewGuid(), int.MaxValue);
            }
            await using (var connection = new NpgsqlConnection(connectionData.ConnectionString))
            {
                await connection.OpenAsync();
                var builder = new NpgsqlDataSourceBuilder(connectionData.ConnectionString);
                builder.ConnectionStringBuilder.SearchPath = new LoadSchema(connection).Load();
                _dataSource = builder.Build();
            }
            _storagePool = new ServerStoragePoolPg(_dataSource, new ServerInheritableAccessApplier(), null, null);
            _server = await ConnectAsync();
            _worker = await ConnectAsync();
        }

        [Fact]
        public async Task A_task_the_server_creates_is_stored_and_reaches_a_worker_and_so_does_its_cancellation()
        {
            Assert.True(_server.IsConnected);
            // The worker's queue for this task type and database (a worker declares it at its start).
            var listener = new Listener();
            var queue = await _worker.GetQueueListenerAsync(_taskType, 1, _database);
            queue.Subscribe(listener);
            // As Database builds it for the database's server-side API.
            var service = new ExternalTaskServiceAsync(_server, _storagePool, null, _database);
            // The task's initiator, stored as DatabaseLogic stores a new person.
            var initiator = new DPerson { Id = 1, Login = "initiator", DisplayName = "Initiator" };
            await _storagePool.UseWriterAsync(async writer => { await writer.UpdatePersonAsync(initiator, string.Empty); return true; });
            var task = new DExternalTask
            {
                Id = Guid.NewGuid(),
                ObjectId = Guid.NewGuid(),
                Type = _taskType,
                State = ExternalTaskState.InProgress,
                InitiatorId = initiator.Id,
                DateCreated = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc),
                Handler = "ocr",
                TaskData = new byte[] { 1, 2, 3 }
            };

            await service.CreateExternalTaskAsync(task);

            var received = await listener.Received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(task.Id, received.Id);
            Assert.Equal(task.ObjectId, received.ObjectId);
            Assert.Equal("ocr", received.Handler);
            Assert.Equal(new byte[] { 1, 2, 3 }, received.TaskData);
            Assert.Equal(task.Id, (await _storagePool.Reader.GetExternalTaskAsync(task.Id)).Id);

            await service.CancelTaskAsync(task.Id);

            Assert.Equal(task.Id, await listener.Cancelled.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.True((await _storagePool.Reader.GetExternalTaskAsync(task.Id)).IsCanceled);
            queue.Unsubscribe(listener);
        }

        public async Task DisposeAsync()
        {
            if (_worker != null)
            {
                await _worker.Channel.QueueDeleteAsync(RabbitExternalTasksQueueManager.GetRoutingKey(_taskType, _database), ifUnused: false, ifEmpty: false);
                _worker.Dispose();
            }
            _server?.Dispose();
            (_storagePool as IDisposable)?.Dispose();
            _dataSource?.Dispose();
            NpgsqlConnection.ClearAllPools();
            await using var server = new NpgsqlConnection(PgServer);
            await server.OpenAsync();
            using var delete = new DeleteDatabaseCommand(server);
            try
            {
                await delete.DeleteAsync(_database);
            }
            catch (PostgresException e) when (e.SqlState == PostgresErrorCodes.InvalidCatalogName)
            {
                // The test failed before creating it.
            }
        }
    }
}
