/*
 * Records which user sessions hold which licenses across a cluster of nodes, keeping all state in
 * Redis sorted sets scored by the Redis server time at the moment of writing. Consume calls write
 * the session under its user/database/license identity, index that identity by node, by license
 * and, for reservations, by reservation, and store a per-session sub-data string that holds the
 * write time. Release reads that sub-data back and removes entries by the stored time. Each node
 * periodically refreshes its own heartbeat score, then sweeps nodes whose heartbeat is older than
 * LicenseExpirationTime and trims their stale entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Transport;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// Subclasses construct it, since the constructor is protected; the Redis connection (_db),
    /// NodeId, serialization and the Redis clock come from RedisEventsManager.
    /// </summary>
    public class RedisClusterManager : RedisEventsManager, IRedisClusterManager
    {
        /// <summary>
        /// Key prefixes; every full key is built by the helper methods below and passed through
        /// GetShardedGlobalName.
        /// </summary>
        private const string LICENSE_STRING_KEY_NAME = "license:info";
        private const string NODE_IDENTITIES_SET_KEY_NAME = "node:identities";
        private const string NODES_SET_KEY_NAME = "alive:nodes";
        private const string LICENSES_SET_KEY_NAME = "licenses";
        private const string USER_PRODUCT_IDENTITY_SET_KEY_NAME = "userProductIdentity";
        private const string RESERVED_LICENSES_SET_KEY_NAME = "licenses:reserved";

        /// <summary>
        /// A missing LicenseExpirationTime in the config falls back to five minutes.
        /// </summary>
        protected RedisClusterManager(RedisConfig config, Func<IConnectionMultiplexer> getMultiplexer, IRedisLogger logger, Guid nodeId)
            : base(config, getMultiplexer, logger, nodeId)
        {
            LicenseExpirationTime = config.LicenseExpirationTime ?? TimeSpan.FromMinutes(5);
        }

        /// <summary>
        /// Returns the sessions now holding the identity plus whether this call added the session;
        /// a session already present yields false and its score is not refreshed.
        /// </summary>
        public async Task<(List<UserSession>, bool)> ConsumeLicenseAsync(Guid licenseId, UserSession session, Action consumingRule)
        {
            var userProductIdentity = new UserProductIdentity(session.LicenseType, session.DatabaseId, session.UserName, null, licenseId);
            var sValues = await _db.SortedSetRangeByScoreAsync(GetLicensesSetKeyName(userProductIdentity));
            var currentSessions = sValues.Select(Deserialize<UserSession>).ToList();
            if (currentSessions.Contains(session))
                return (currentSessions, false);

            // consumingRule runs only for the first session of an identity and before any write,
            // so an exception from it leaves Redis unchanged.
            if (currentSessions.Count == 0)
                consumingRule?.Invoke();

            await ConsumeOrExtendLicenseAsync(session, userProductIdentity, licenseId);
            currentSessions.Add(session);
            return (currentSessions, true);
        }

        /// <summary>
        /// Re-adding an existing sorted-set member updates its score, so a repeat call moves every
        /// entry to the new time instead of duplicating it.
        /// </summary>
        private async Task ConsumeOrExtendLicenseAsync(UserSession client, UserProductIdentity identity, Guid licenseId)
        {
            // The same time is used as every score and is saved in the sub-data, which lets
            // ReleaseLicenseAsync find these entries by score later.
            long time = await GetRedisTimeAsync();
            await _db.SortedSetAddAsync(GetNodeIdentitiesSetKeyName(NodeId), Serialize(identity), time);
            await _db.SortedSetAddAsync(GetLicensesSetKeyName(identity), Serialize(client), time);
            await _db.SortedSetAddAsync(GetUserProductIdentitySetKeyName(client.LicenseType, licenseId), Serialize(identity), time);
            await _db.StringSetAsync(UserSessionSubDataStringKeyName(client.SessionId, client.LicenseType, licenseId), Serialize(new UserSessionSubData(time, client, null)));
        }

        /// <summary>
        /// Same writes as ConsumeOrExtendLicenseAsync, plus the identity is indexed under the
        /// reservation and the reservation id is kept in the sub-data.
        /// </summary>
        private async Task ConsumeOrExtendReservedLicenseAsync(UserSession session, Guid licenseId, Guid reservationId, UserProductIdentity identity)
        {
            long time = await GetRedisTimeAsync();
            await _db.SortedSetAddAsync(GetNodeIdentitiesSetKeyName(NodeId), Serialize(identity), time);
            await _db.SortedSetAddAsync(GetLicensesSetKeyName(identity), Serialize(session), time);
            await _db.SortedSetAddAsync(GetUserProductIdentitySetKeyName(session.LicenseType, licenseId), Serialize(identity), time);
            await _db.SortedSetAddAsync(GetReservedLicensesSetKeyName(reservationId), Serialize(identity), time);
            await _db.StringSetAsync(UserSessionSubDataStringKeyName(session.SessionId, session.LicenseType, licenseId), Serialize(new UserSessionSubData(time, session, reservationId)));
        }

        /// <summary>
        /// Returns false when no sub-data exists for the session, so releasing twice is harmless.
        /// </summary>
        public async Task<bool> ReleaseLicenseAsync(Guid sessionId, int licenseType, Guid licenseId)
        {
            var value = await _db.StringGetAsync(UserSessionSubDataStringKeyName(sessionId, licenseType, licenseId));
            if (!value.HasValue)
                return false;
            var subData = Deserialize<UserSessionSubData>(value);
            if (subData.ReservationId.HasValue)
                await _db.SortedSetRemoveRangeByScoreAsync(GetReservedLicensesSetKeyName(subData.ReservationId.Value), subData.Time, subData.Time);
            var userIdentity = new UserProductIdentity(licenseType, subData.DatabaseId, subData.UserName, subData.ReservationId, licenseId);
            await _db.SortedSetRemoveRangeByScoreAsync(GetLicensesSetKeyName(userIdentity), subData.Time, subData.Time);
            var sValues = await _db.SortedSetRangeByScoreAsync(GetLicensesSetKeyName(userIdentity));
            // The identity leaves the per-license index only once its last session is gone, which
            // keeps GetConsumedLicensesCountAsync counting identities still in use.
            if (!sValues.Select(Deserialize<UserSession>).Any())
                await _db.SortedSetRemoveAsync(GetUserProductIdentitySetKeyName(licenseType, licenseId), Serialize(userIdentity));
            await _db.SortedSetRemoveAsync(GetNodeIdentitiesSetKeyName(NodeId), Serialize(userIdentity));
            await _db.KeyDeleteAsync(UserSessionSubDataStringKeyName(sessionId, licenseType, licenseId));
            return true;
        }

        /// <summary>
        /// Lists each identity indexed for the license with its sessions, skipping identities whose
        /// session set has become empty.
        /// </summary>
        public async Task<List<ConsumedLicense>> GetConsumedLicensesAsync(int licenseType, Guid licenseId)
        {
            var sessionsValues = await _db.SortedSetRangeByScoreAsync(GetUserProductIdentitySetKeyName(licenseType, licenseId));
            var identities = sessionsValues.Select(Deserialize<UserProductIdentity>);
            var result = new List<ConsumedLicense>();
            foreach (var identity in identities)
            {
                var sValues = await _db.SortedSetRangeByScoreAsync(GetLicensesSetKeyName(identity));
                var currentSessions = sValues.Select(Deserialize<UserSession>).ToList();
                if (currentSessions.Any())
                    result.Add(new ConsumedLicense(currentSessions, identity.ReservationId));
            }
            return result;
        }

        /// <summary>
        /// Counts distinct user/database identities, not sessions: one user with three sessions
        /// counts as 1.
        /// </summary>
        public async Task<int> GetConsumedLicensesCountAsync(int licenseType, Guid licenseId)
        {
            return (int)await _db.SortedSetLengthAsync(GetUserProductIdentitySetKeyName(licenseType, licenseId));
        }

        /// <summary>
        /// Same flow as ConsumeLicenseAsync, but the identity carries the reservation id and is
        /// also recorded in the reservation's set.
        /// </summary>
        public async Task<(List<UserSession>, bool)> ConsumeReservedLicenseAsync(UserSession session, ReservationRule reservationRule, Action consumingRule)
        {
            var userProductIdentity = new UserProductIdentity(session.LicenseType, session.DatabaseId, session.UserName, reservationRule.ReservationId, reservationRule.LicenseId);
            var sValues = await _db.SortedSetRangeByScoreAsync(GetLicensesSetKeyName(userProductIdentity));
            var currentSessions = sValues.Select(Deserialize<UserSession>).ToList();
            if (currentSessions.Contains(session))
                return (currentSessions, false);

            if (currentSessions.Count == 0)
                consumingRule?.Invoke();

            await ConsumeOrExtendReservedLicenseAsync(session, reservationRule.LicenseId, reservationRule.ReservationId, userProductIdentity);
            currentSessions.Add(session);
            return (currentSessions, true);
        }

        public async Task<List<ConsumedLicense>> GetReservedConsumedLicensesAsync(ReservationRule reservation)
        {
            var sessionsValues = await _db.SortedSetRangeByScoreAsync(GetReservedLicensesSetKeyName(reservation.ReservationId));
            var identities = sessionsValues.Select(Deserialize<UserProductIdentity>).ToList();
            var result = new List<ConsumedLicense>();
            foreach (var identity in identities)
            {
                var sValues = await _db.SortedSetRangeByScoreAsync(GetLicensesSetKeyName(identity));
                var currentSessions = sValues.Select(Deserialize<UserSession>).ToList();
                if (currentSessions.Any())
                    result.Add(new ConsumedLicense(currentSessions, identity.ReservationId));
            }
            return result;
        }

        /// <summary>
        /// Counts identities recorded under the reservation, not sessions.
        /// </summary>
        public async Task<int> GetReservedConsumedLicensesCountAsync(ReservationRule reservation)
        {
            return (int)await _db.SortedSetLengthAsync(GetReservedLicensesSetKeyName(reservation.ReservationId));
        }

        /// <summary>
        /// Cutoff is Redis time minus the expiration in ticks: with the default five minutes,
        /// 3,000,000,000 ticks back from now.
        /// </summary>
        public async Task CleanExpiredNodesAsync()
        {
            var time = await GetRedisTimeAsync();
            var expirationTimeAgo = time - LicenseExpirationTime.Ticks;
            // Only nodes whose last heartbeat score is at or below the cutoff are swept; nodes
            // refreshed more recently keep all their entries.
            var sValues = await _db.SortedSetRangeByScoreAsync(GetNodesSetKeyName(), 0, expirationTimeAgo);
            var nodes = sValues.Select(Deserialize<Guid>);
            foreach (var node in nodes)
            {
                var uValues = await _db.SortedSetRangeByScoreAsync(GetNodeIdentitiesSetKeyName(node));
                var identities = uValues.Select(Deserialize<UserProductIdentity>).ToList();
                foreach (var identity in identities)
                {
                    await _db.SortedSetRemoveRangeByScoreAsync(GetLicensesSetKeyName(identity), 0, expirationTimeAgo);
                    // Entries in these sets that were written by live nodes but are also older
                    // than the cutoff are trimmed as well, since the range is by score across the
                    // whole set.
                    await _db.SortedSetRemoveRangeByScoreAsync(GetUserProductIdentitySetKeyName(identity.LicenseType, identity.LicenseId), 0, expirationTimeAgo);
                    var lValues = await _db.SortedSetRangeByScoreAsync(GetLicensesSetKeyName(identity));
                    var sessions = lValues.Select(Deserialize<UserSession>).ToList();
                    foreach (var session in sessions)
                        await _db.KeyDeleteAsync(UserSessionSubDataStringKeyName(session.SessionId, identity.LicenseType, identity.LicenseId));
                    if (identity.ReservationId != null)
                    {
                        await _db.SortedSetRemoveRangeByScoreAsync(GetReservedLicensesSetKeyName(identity.ReservationId.Value), 0, expirationTimeAgo);
                    }
                }
                await _db.SortedSetRemoveRangeByScoreAsync(GetNodeIdentitiesSetKeyName(node), 0, expirationTimeAgo);
            }
            // The expired nodes are dropped from the alive set last, after their identities were
            // processed.
            await _db.SortedSetRemoveRangeByScoreAsync(GetNodesSetKeyName(), 0, expirationTimeAgo);
        }

        /// <summary>
        /// Writing this node's heartbeat before sweeping keeps the node itself out of the expired
        /// range.
        /// </summary>
        public async Task RefreshAliveNodeAsync()
        {
            var time = await GetRedisTimeAsync();
            await _db.SortedSetAddAsync(GetNodesSetKeyName(), Serialize(NodeId), time);
            await CleanExpiredNodesAsync();
        }

        private string GetNodeIdentitiesSetKeyName(Guid nodeId)
        {
            return GetShardedGlobalName($"{NODE_IDENTITIES_SET_KEY_NAME}:{nodeId}");
        }

        private string GetNodesSetKeyName()
        {
            return GetShardedGlobalName(NODES_SET_KEY_NAME);
        }

        private string GetUserProductIdentitySetKeyName(int licenseType, Guid licenseId)
        {
            return GetShardedGlobalName($@"{USER_PRODUCT_IDENTITY_SET_KEY_NAME}:{licenseType}:{licenseId}");
        }

        /// <summary>
        /// The reservation id is not part of this key, so reserved and unreserved consumptions by
        /// the same user, database and license share one session set.
        /// </summary>
        private string GetLicensesSetKeyName(UserProductIdentity identity)
        {
            return GetShardedGlobalName($"{LICENSES_SET_KEY_NAME}:{identity.LicenseType}:{identity.UserName}:{identity.DatabaseId}:{identity.LicenseId}");
        }

        private string UserSessionSubDataStringKeyName(Guid sessionId, int licenseType, Guid licenseId)
        {
            return GetShardedGlobalName($"{LICENSE_STRING_KEY_NAME}:{sessionId}:{licenseType}:{licenseId}");
        }

        private string GetReservedLicensesSetKeyName(Guid reservationId)
        {
            return GetShardedGlobalName($"{RESERVED_LICENSES_SET_KEY_NAME}:{reservationId}");
        }
        /// <summary>
        /// Set from the config in the constructor; subclasses may overwrite it.
        /// </summary>
        public TimeSpan LicenseExpirationTime { get; protected set; }
    }
}
