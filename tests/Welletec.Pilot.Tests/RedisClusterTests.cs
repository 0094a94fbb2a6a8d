using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using StackExchange.Redis;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.Core;
using Xunit;
using RedisConfig = Welletec.Pilot.Common.RedisConfig;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// Runs the Redis connector against a real server (.ci/redis starts one) the way the daemon's
    /// scalable mode joins it: each node gets its cluster manager through RedisClusterManagerHolder,
    /// and the cluster's reservation settings are kept in step between nodes by its events. Every
    /// key carries the test's own cluster id and is deleted afterwards.
    /// </summary>
    public sealed class RedisClusterTests : IDisposable
    {
        private static readonly string ConnectionString =
            Environment.GetEnvironmentVariable("PILOT_TEST_REDIS") is { Length: > 0 } fromEnv
                ? fromEnv
                : "127.0.0.1:6379";

        private readonly string _clusterId = "pilot_test_" + Guid.NewGuid().ToString("N");
        private readonly string _reservationsFile = Path.Combine(Path.GetTempPath(), "pilot_test_" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        /// <summary>
        /// What ServerConfigurationScale gives RedisClusterManagerHolder: the cluster's Redis settings
        /// and this server's version.
        /// </summary>
        private sealed class ClusterInfo : IClusterInfoProvider
        {
            public RedisConfig RedisConfig { get; init; }
            public Version ServerVersion { get; init; }
        }

        private async Task<(RedisClusterManagerHolder holder, ReservationSettingsConnectorThreadSafeScale reservations)> StartNodeAsync(string pipeName)
        {
            var clusterInfo = new ClusterInfo
            {
                RedisConfig = new RedisConfig
                {
                    ConnectionString = new RedisConnectionString { ConnectionString = ConnectionString },
                    ClusterId = _clusterId
                },
                ServerVersion = new Version(25, 1, 0, 0)
            };
            // As Program.Main and PilotServiceFactory build them for a node in scalable mode.
            var holder = new RedisClusterManagerHolder(clusterInfo, pipeName, new RedisConnectionListenerWrapper(), Guid.NewGuid());
            _disposables.Add(holder);
            var reservations = new ReservationSettingsConnectorThreadSafeScale(new ReservationSettingsDb(_reservationsFile), holder.RedisClusterManager);
            _disposables.Insert(0, reservations);
            await reservations.InitializeAsync();
            return (holder, reservations);
        }

        [Fact]
        public async Task ReservationSavedOnOneNodeReachesTheOtherNodeThroughRedis()
        {
            var (first, firstReservations) = await StartNodeAsync("pilot_test_node_a");
            var (second, secondReservations) = await StartNodeAsync("pilot_test_node_b");
            Assert.True(first.RedisClusterManager.IsConnected);
            Assert.True(second.RedisClusterManager.IsConnected);
            Assert.Empty(secondReservations.Get());

            var reservation = new DReservation
            {
                Id = Guid.NewGuid(),
                DatabaseId = Guid.NewGuid(),
                LicenseId = Guid.NewGuid(),
                ProductId = 3,
                Amount = 2,
                OrganisationUnitIds = new List<int> { 5 },
                OrganisationUnitTitle = "Design"
            };
            firstReservations.InsertOrUpdate(reservation);

            // The second node reloads only when the first node's event arrives through Redis.
            for (var i = 0; i < 100 && !secondReservations.Get().Any(); i++)
                await Task.Delay(100);
            var received = Assert.Single(secondReservations.Get());
            Assert.Equal(reservation.Id, received.Id);
            Assert.Equal(2, received.Amount);
            Assert.Equal(new[] { 5 }, received.OrganisationUnitIds);
        }

        [Fact]
        public void ConnectionListsAndDeletesTheKeysOfItsConfiguredDatabase()
        {
            using var connection = new RedisConnection(new Welletec.Pilot.DataClasses.RedisConfig { ConnectionString = ConnectionString, DatabaseNo = 5, NameSuffix = _clusterId }, Guid.NewGuid());
            connection.SetField("field", "value", TimeSpan.FromMinutes(1));

            Assert.Contains((RedisKey)connection.FormatName("field"), connection.GetKeys()[RedisType.String]);
            connection.DeleteKeys();
            Assert.Null(connection.GetField<string>("field"));
        }

        public void Dispose()
        {
            // The managers' own key scan finds the keys carrying this cluster id (node list, version).
            var manager = _disposables.OfType<RedisClusterManagerHolder>().FirstOrDefault()?.RedisClusterManager;
            manager?.DeleteKeys();
            foreach (var disposable in _disposables)
                disposable.Dispose();
            File.Delete(_reservationsFile);
            using var redis = ConnectionMultiplexer.Connect(ConnectionString);
            var server = redis.GetServer(redis.GetEndPoints().First());
            Assert.Empty(server.Keys(pattern: "*" + _clusterId + "*"));
        }
    }
}
