/*
 * Keeps license leases in Redis. Each lease has a serialized record and an owner record under
 * their own keys, and its id is added to sets for its license type, its whole license and,
 * optionally, its reservation; those sets' sizes are the counts that limits are checked against.
 * Acquire checks the limits and writes every key in one Lua script, so no other call sees a
 * half-made lease. Release reads the record back to rebuild the same keys, then removes them in a
 * script that first confirms the stored value is unchanged. InitializeAsync must run first,
 * because every Redis call goes through the database it sets, and both acquire and release report
 * the new per-type count to the events manager.
 */
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.LicenseCoreShared.gRPC;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.gRPC.Events;
using Welletec.Pilot.Server.Core.gRPC.Licenses;
using log4net;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.RedisConnector.gRPC.Licenses
{
    public sealed class RedisLicenseLeaseStore : ILicenseLeaseStore, IStartupInitializable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RedisLicenseLeaseStore));

        private readonly IRedisConnectionMultiplexerHolder _connectionMultiplexerHolder;
        private readonly IRedisValueSerializer _serializer;
        private readonly RedisKeySpace _keys;
        private readonly IRedisEventsManager _redisEventsManager;
        /// <summary>
        /// Stays null until InitializeAsync runs, so any method called earlier fails when it
        /// touches the database.
        /// </summary>
        private IDatabase _database;

        public RedisLicenseLeaseStore(
            IRedisConnectionMultiplexerHolder connectionMultiplexerHolder,
            IRedisValueSerializer serializer,
            RedisKeySpace keys,
            IRedisEventsManager redisEventsManager)
        {
            _connectionMultiplexerHolder = connectionMultiplexerHolder ?? throw new ArgumentNullException(nameof(connectionMultiplexerHolder));
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            _keys = keys ?? throw new ArgumentNullException(nameof(keys));
            _redisEventsManager = redisEventsManager ?? throw new ArgumentNullException(nameof(redisEventsManager));
        }

        /// <summary>
        /// Explicit interface implementation, so it can only be called through
        /// IStartupInitializable; it does no I/O and completes at once.
        /// </summary>
        Task IStartupInitializable.InitializeAsync()
        {
            _database = _connectionMultiplexerHolder.Multiplexer.GetDatabase();
            return Task.CompletedTask;
        }

        public async Task<LicenseLease> AcquireAsync(LeaseAcquireStoreRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // A reservation limit is counted on the reservation's own set; without a ReservationId
            // the script's KEYS[4] would be the whole-license set, so the limit would be checked
            // against the wrong count.
            if (request.MaxReservationCount.HasValue && !request.ReservationId.HasValue)
            {
                throw new InvalidOperationException("MaxReservationCount requires ReservationId.");
            }

            cancellationToken.ThrowIfCancellationRequested();

            // The lease id is made here, before any Redis call, so that the catch block below can
            // use the same id to undo a write whose outcome is unknown.
            var leaseId = Guid.NewGuid();
            // Owner data is validated before anything is written, so a bad owner throws without
            // changing Redis.
            var leaseOwner = CreateOwnerRecord(leaseId, request.LicenseType, request.LeaseOwner);
            var leaseRecord = new LeaseRecord
            {
                LeaseId = leaseId,
                LicenseId = request.LicenseId,
                LicenseType = request.LicenseType,
                CreatedUtc = DateTime.UtcNow,
                ReservationId = request.ReservationId
            };

            var leaseKey = _keys.Lease(leaseId);
            var leaseOwnerKey = _keys.LeaseOwner(leaseId);
            var typeSetKey = _keys.LicenseTypeSet(request.LicenseId, request.LicenseType);
            var totalSetKey = _keys.LicenseAllSet(request.LicenseId);
            // With no reservation, KEYS[4] is just the whole-license set; the script only reads it
            // when ARGV[4] holds a limit and only adds to it when hasReservation is 1, and both
            // need a ReservationId.
            var reservationSetKey = request.ReservationId.HasValue
                ? _keys.ReservationSet(request.ReservationId.Value)
                : totalSetKey;
            var reservedTypeSetKey = _keys.ReservedTypeSet(request.LicenseId, request.LicenseType);

            // Limits left unset are sent as empty strings, and tonumber of those gives nil, so
            // that check is skipped. Checks run in order: total, reservation, type. A lease
            // without a reservation must leave free the type slots that reservations haven't used
            // yet: with maxTypeCount 10, reservedQuota 3 and 1 reserved lease, 2 slots stay held,
            // effectiveMax becomes 8, and 8 existing leases give -3. On success the reply is {1,
            // new size of the type set}.
            const string script = @"
local maxTotalCount = tonumber(ARGV[3])
local maxReservationCount = tonumber(ARGV[4])
local maxTypeCount = tonumber(ARGV[5])
local hasReservation = tonumber(ARGV[6])
local reservedQuota = tonumber(ARGV[7])

if maxTotalCount and redis.call('SCARD', KEYS[3]) >= maxTotalCount then
    return {-1, 0}
end

if maxReservationCount and redis.call('SCARD', KEYS[4]) >= maxReservationCount then
    return {-2, 0}
end

if maxTypeCount then
    local effectiveMax = maxTypeCount

    if hasReservation == 0 and reservedQuota > 0 then
        local remainingReservedQuota = reservedQuota - redis.call('SCARD', KEYS[5])
        if remainingReservedQuota < 0 then
            remainingReservedQuota = 0
        end

        effectiveMax = effectiveMax - remainingReservedQuota
        if effectiveMax < 0 then
            effectiveMax = 0
        end
    end

    if redis.call('SCARD', KEYS[2]) >= effectiveMax then
        return {-3, 0}
    end
end

redis.call('SET', KEYS[1], ARGV[2])
redis.call('SET', KEYS[6], ARGV[8])
redis.call('SADD', KEYS[2], ARGV[1])
redis.call('SADD', KEYS[3], ARGV[1])

if hasReservation == 1 then
    redis.call('SADD', KEYS[4], ARGV[1])
    redis.call('SADD', KEYS[5], ARGV[1])
end

return {1, redis.call('SCARD', KEYS[2])}
";

            RedisValue[] result;
            try
            {
                // Key order must match the script: KEYS[1] lease, [2] type set, [3] license set,
                // [4] reservation set, [5] reserved-type set, [6] owner. ARGV[1] is the id string
                // stored in the sets.
                result = (RedisValue[])await _database.ScriptEvaluateAsync(
                    script,
                        new RedisKey[] { leaseKey, typeSetKey, totalSetKey, reservationSetKey, reservedTypeSetKey, leaseOwnerKey },
                    new RedisValue[]
                    {
                        leaseId.ToNString(),
                        _serializer.Serialize(leaseRecord),
                        request.MaxTotalCount?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
                        request.MaxReservationCount?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
                        request.MaxTypeCount?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
                        request.ReservationId.HasValue ? 1 : 0,
                        request.ReservedQuota,
                        _serializer.Serialize(leaseOwner)
                    });

                // A cancellation seen here comes after the script may already have written the
                // lease; throwing it sends control to the catch, which undoes that write.
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception acquireException)
            {
                // If the script never ran, ReleaseAsync finds no lease key and changes nothing.
                // Either way, the original exception is rethrown afterwards.
                await TryCompensateFailedAcquireAsync(leaseId, request, acquireException);
                throw;
            }

            // 1 means written; -1, -2 and -3 name which limit was reached, in the script's check
            // order.
            switch ((long)result[0])
            {
                case 1:
                    // The checked cast throws OverflowException if the set size is beyond int
                    // range.
                    _redisEventsManager.NotifyLicenseConsumptionChanged(request.LicenseId, request.LicenseType, checked((int)(long)result[1]));
                    return new LicenseLease(leaseId, request.LicenseId, request.LicenseType);

                case -1:
                    // The script only returns -1 when ARGV[3] parsed to a number, so MaxTotalCount
                    // has a value here; the same holds for -2 and -3 below.
                    throw new OverflowLicenseCountException(request.LicenseType, request.MaxTotalCount!.Value, typeof(RedisLicenseLeaseStore));

                case -2:
                    throw new OverflowLicenseCountException(request.LicenseType, request.MaxReservationCount!.Value, typeof(RedisLicenseLeaseStore));

                case -3:
                    throw new OverflowLicenseCountException(request.LicenseType, request.MaxTypeCount!.Value, typeof(RedisLicenseLeaseStore));
            }

            throw new InvalidOperationException("Unexpected Redis lease acquire result: " + result?.ToString());
        }

        public async Task<bool> ReleaseAsync(Guid leaseId, CancellationToken cancellationToken = default)
        {
            // An empty id gives false without a Redis call.
            if (leaseId == Guid.Empty)
            {
                return false;
            }

            cancellationToken.ThrowIfCancellationRequested();

            var leaseKey = _keys.Lease(leaseId);
            // The record is read first because the license id, type and reservation it holds are
            // needed to build the keys to remove.
            var leaseValue = await _database.StringGetAsync(leaseKey);

            cancellationToken.ThrowIfCancellationRequested();

            if (leaseValue.IsNullOrEmpty)
            {
                return false;
            }

            var record = _serializer.Deserialize<LeaseRecord>(leaseValue);
            if (record == null)
            {
                throw new InvalidOperationException("Lease payload is invalid.");
            }

            var totalSetKey = _keys.LicenseAllSet(record.LicenseId);
            var reservationSetKey = record.ReservationId.HasValue
                ? _keys.ReservationSet(record.ReservationId.Value)
                : totalSetKey;

            // Compares the stored value with the one read above; if the lease was removed or
            // replaced in between, it returns {0, 0} and nothing is deleted. DEL removes the lease
            // and owner keys together.
            const string script = @"
if redis.call('GET', KEYS[1]) ~= ARGV[2] then
    return {0, 0}
end

redis.call('DEL', KEYS[1], KEYS[6])
redis.call('SREM', KEYS[2], ARGV[1])
redis.call('SREM', KEYS[3], ARGV[1])

if tonumber(ARGV[3]) == 1 then
    redis.call('SREM', KEYS[4], ARGV[1])
    redis.call('SREM', KEYS[5], ARGV[1])
end

return {1, redis.call('SCARD', KEYS[2])}
";

            // Keys are in the same order as in the acquire script, rebuilt from the stored record,
            // not from the caller.
            var result = (RedisValue[])await _database.ScriptEvaluateAsync(
                script,
                new RedisKey[]
                {
                    _keys.Lease(record.LeaseId),
                    _keys.LicenseTypeSet(record.LicenseId, record.LicenseType),
                    totalSetKey,
                    reservationSetKey,
                        _keys.ReservedTypeSet(record.LicenseId, record.LicenseType),
                    _keys.LeaseOwner(record.LeaseId)
                },
                new RedisValue[]
                {
                    record.LeaseId.ToNString(),
                    leaseValue,
                    record.ReservationId.HasValue ? 1 : 0
                });

            // 0 means the value changed since it was read, so nothing was removed and no event is
            // sent.
            if ((long)result[0] != 1)
            {
                return false;
            }

            _redisEventsManager.NotifyLicenseConsumptionChanged(record.LicenseId, record.LicenseType, checked((int)(long)result[1]));
            return true;
        }

        private async Task TryCompensateFailedAcquireAsync(Guid leaseId, LeaseAcquireStoreRequest request, Exception acquireException)
        {
            try
            {
                // CancellationToken.None lets the cleanup run even when the acquire failed through
                // cancellation.
                var compensated = await ReleaseAsync(leaseId, CancellationToken.None);
                if (compensated)
                {
                    Logger.Warn($"Compensated failed license lease acquire. LeaseId {leaseId}, LicenseId {request.LicenseId}, LicenseType {request.LicenseType}.");
                }
            }
            catch (Exception compensationException)
            {
                // Cleanup errors are only logged, so the caller still gets the acquire exception,
                // not this one.
                Logger.Error(
                    $"Failed to compensate license lease acquire. LeaseId {leaseId}, LicenseId {request.LicenseId}, LicenseType {request.LicenseType}, AcquireError {acquireException.GetType().Name}.",
                    compensationException);
            }
        }

        /// <summary>
        /// Tolerant read with no owner data: set members that are not Guids, missing lease keys and
        /// payloads that deserialize to null are all skipped without error.
        /// </summary>
        public async Task<IReadOnlyCollection<LeaseRecord>> GetActiveAsync(Guid licenseId, int licenseType)
        {
            var members = await _database.SetMembersAsync(_keys.LicenseTypeSet(licenseId, licenseType));
            if (members.Length == 0)
            {
                return Array.Empty<LeaseRecord>();
            }

            var keys = new List<RedisKey>(members.Length);
            foreach (var member in members)
            {
                if (!member.IsNullOrEmpty && Guid.TryParse((string)member, out var leaseId))
                {
                    keys.Add(_keys.Lease(leaseId));
                }
            }

            if (keys.Count == 0)
            {
                return Array.Empty<LeaseRecord>();
            }

            // The batched get returns values in key order; missing keys come back empty and are
            // skipped below.
            var values = await _database.StringGetAsync(keys.ToArray());
            var records = new List<LeaseRecord>(values.Length);
            foreach (var value in values)
            {
                if (value.IsNullOrEmpty)
                {
                    continue;
                }

                var record = _serializer.Deserialize<LeaseRecord>(value);
                if (record != null)
                {
                    records.Add(record);
                }
            }

            return records;
        }

        /// <summary>
        /// Strict form of GetActiveAsync: a lease is skipped only when its lease or owner key is
        /// missing, while bad payloads or mismatched ids throw for the whole call.
        /// </summary>
        public async Task<IReadOnlyCollection<ActiveLeaseRecord>> GetActiveLeasesAsync(Guid licenseId, int licenseType, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var members = await _database.SetMembersAsync(_keys.LicenseTypeSet(licenseId, licenseType));
            cancellationToken.ThrowIfCancellationRequested();

            if (members.Length == 0)
            {
                return Array.Empty<ActiveLeaseRecord>();
            }

            var leaseIds = new List<Guid>(members.Length);
            foreach (var member in members)
            {
                if (!member.IsNullOrEmpty && Guid.TryParse((string)member, out var leaseId))
                {
                    leaseIds.Add(leaseId);
                }
            }

            if (leaseIds.Count == 0)
            {
                return Array.Empty<ActiveLeaseRecord>();
            }

            // Lease keys fill the first half and owner keys the second; with 3 ids, keys[0..2] are
            // leases and keys[3..5] owners, so value i pairs with value i + 3.
            var keys = new RedisKey[leaseIds.Count * 2];
            for (var i = 0; i < leaseIds.Count; i++)
            {
                keys[i] = _keys.Lease(leaseIds[i]);
                keys[leaseIds.Count + i] = _keys.LeaseOwner(leaseIds[i]);
            }

            var values = await _database.StringGetAsync(keys);
            cancellationToken.ThrowIfCancellationRequested();

            var records = new List<ActiveLeaseRecord>(leaseIds.Count);
            for (var i = 0; i < leaseIds.Count; i++)
            {
                var leaseValue = values[i];
                var ownerValue = values[leaseIds.Count + i];
                if (leaseValue.IsNullOrEmpty || ownerValue.IsNullOrEmpty)
                {
                    continue;
                }

                var lease = _serializer.Deserialize<LeaseRecord>(leaseValue) ?? throw new InvalidOperationException("Lease payload is invalid.");
                var owner = _serializer.Deserialize<LeaseOwnerRecord>(ownerValue) ?? throw new InvalidOperationException("Lease owner payload is invalid.");

                // Both records must carry the id taken from the set member, which catches a
                // payload stored under the wrong key.
                if (lease.LeaseId != leaseIds[i] || owner.LeaseId != leaseIds[i])
                {
                    throw new InvalidOperationException("Lease payload has unexpected LeaseId.");
                }

                // Stored owners are checked by the same rules as on acquire, so one invalid owner
                // fails the whole listing.
                ValidateOwner(licenseType, owner);
                records.Add(new ActiveLeaseRecord(lease, owner));
            }

            return records;
        }

        public async Task<int> GetCountAsync(Guid licenseId, int licenseType)
        {
            // Counts are set sizes, the same numbers the acquire script compares with its limits;
            // checked throws OverflowException if one exceeds int range.
            var result = await _database.SetLengthAsync(_keys.LicenseTypeSet(licenseId, licenseType));
            return checked((int)result);
        }

        public async Task<int> GetTotalCountAsync(Guid licenseId)
        {
            var result = await _database.SetLengthAsync(_keys.LicenseAllSet(licenseId));
            return checked((int)result);
        }

        public async Task<int> GetReservedCountAsync(Guid reservationId)
        {
            var result = await _database.SetLengthAsync(_keys.ReservationSet(reservationId));
            return checked((int)result);
        }

        /// <summary>
        /// Copies the caller's owner onto the new lease id and validates it; a null owner throws
        /// ArgumentNullException.
        /// </summary>
        private static LeaseOwnerRecord CreateOwnerRecord(Guid leaseId, int licenseType, LeaseOwner source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source), "LeaseOwner is required.");
            }

            var owner = new LeaseOwnerRecord
            {
                LeaseId = leaseId,
                SessionId = source.SessionId,
                Login = source.Login,
                DatabaseName = source.DatabaseName
            };

            ValidateOwner(licenseType, owner);
            return owner;
        }

        /// <summary>
        /// Plugin license types need a non-empty SessionId only; every other type needs a non-blank
        /// Login and DatabaseName, and SessionId is not checked.
        /// </summary>
        private static void ValidateOwner(int licenseType, LeaseOwnerRecord owner)
        {
            if (LicenseTypePolicy.IsPlugin(licenseType))
            {
                if (owner.SessionId == Guid.Empty)
                {
                    throw new InvalidOperationException("Plugin lease owner SessionId is required.");
                }

                return;
            }

            if (string.IsNullOrWhiteSpace(owner.Login) || string.IsNullOrWhiteSpace(owner.DatabaseName))
            {
                throw new InvalidOperationException("Main lease owner Login and DatabaseName are required.");
            }
        }
    }
}
