/*
 * Keeps in Redis one license lease per main-license group, shared by the sessions that join it:
 * the lease is acquired when the first session joins and released when the last one leaves. Each
 * session gets a binding hash pointing at its group, and each group has a sessions hash (session
 * id to identity key), an idents hash (identity key to session id), a lease hash and a lock key.
 * AcquireAsync and ReleaseAsync make their changes under the group lock through RedisLockRunner,
 * and every Lua script that writes first checks that the lock key still holds this call's lock
 * value. InitializeAsync must run before the other methods, since it alone assigns the database
 * handle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.LicenseCoreShared.gRPC;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.gRPC.Licenses;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector.gRPC.Licenses
{
    public sealed class RedisMainLicenseStore: IMainLicenseStore, IStartupInitializable
    {
        /// <summary>
        /// Field names of the binding and lease hashes; the commit and compensation scripts spell
        /// the lease field names out literally, so renaming one here would make the C# and Lua
        /// sides disagree.
        /// </summary>
        private const string FIELD_LEASE_ID = "LeaseId";
        private const string FIELD_LOGIN = "Login";
        private const string FIELD_DATABASE_NAME = "DatabaseName";
        private const string FIELD_LICENSE_TYPE = "LicenseType";
        private const string FIELD_LICENSE_ID = "LicenseId";
        /// <summary>
        /// Return codes of the Lua scripts: -1 when the session is not in the group or the group
        /// changed, -2 when the lock key no longer holds this call's lock value; the commit script
        /// also returns -3, which is checked as a literal.
        /// </summary>
        private const long SESSION_NOT_FOUND = -1L;
        private const long LOCK_LOST = -2L;

        private static readonly IRedisLogger Logger = RedisLogger.GetLogger();

        private readonly IRedisConnectionMultiplexerHolder _connectionMultiplexerHolder;
        /// <summary>
        /// Null until InitializeAsync assigns it; every Redis call in this class goes through this
        /// handle.
        /// </summary>
        private IDatabase _database;
        private readonly RedisLockOptions _options;
        private readonly RedisKeySpace _keys;

        public RedisMainLicenseStore(
            IRedisConnectionMultiplexerHolder connectionMultiplexerHolder,
            RedisLockOptions options,
            RedisKeySpace keys)
        {
            _connectionMultiplexerHolder = connectionMultiplexerHolder ?? throw new ArgumentNullException(nameof(connectionMultiplexerHolder));
            
            if (options == null) throw new ArgumentNullException(nameof(options));
            // LockTtl must be positive, the retry count at least one and the delay non-negative;
            // all three are passed unchanged to RedisLockRunner on every lock.
            if (options.LockTtl <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(options.LockTtl));
            if (options.LockRetryCount <= 0) throw new ArgumentOutOfRangeException(nameof(options.LockRetryCount));
            if (options.LockRetryDelayMs < 0) throw new ArgumentOutOfRangeException(nameof(options.LockRetryDelayMs));
            
            _options = options;
            _keys = keys ?? throw new ArgumentNullException(nameof(keys));
        }

        Task IStartupInitializable.InitializeAsync()
        {
            // The public methods depend on this assignment having run, since the constructor
            // leaves the handle unset.
            _database = _connectionMultiplexerHolder.Multiplexer.GetDatabase();
            
            return Task.CompletedTask;
        }

        public async Task<MainLicenseStoreAcquireResult> AcquireAsync(
            MainLicenseGroupKey groupKey,
            Guid sessionId,
            string selfIdentity,
            bool supportsMultipleSessions,
            Func<CancellationToken, Task<LicenseLease>> acquireLicense,
            Func<LicenseLease, CancellationToken, Task> releaseLicense,
            CancellationToken cancellationToken = default)
        {
            if (sessionId == Guid.Empty) throw new ArgumentException("SessionId is empty.", nameof(sessionId));
            if (acquireLicense == null) throw new ArgumentNullException(nameof(acquireLicense));
            if (releaseLicense == null) throw new ArgumentNullException(nameof(releaseLicense));

            // The binding is written before the lock is taken, so a session refused later still
            // has one; the identity-limit branch at the end deletes it again.
            await WriteSessionBindingAsync(sessionId, groupKey, cancellationToken);

            var lockKey = _keys.MainLicenseLock(groupKey);
            // The lambda runs while this call holds the group lock; lockValue is the value the
            // scripts compare with the lock key to confirm that ownership.
            var result = await RedisLockRunner.RunWithAutoRenewAsync(
                _database,
                lockKey,
                _options.LockTtl,
                _options.LockRetryCount,
                _options.LockRetryDelayMs,
                async (lockValue, operationToken) =>
                {
                    var sessionsKey = _keys.Sessions(groupKey);
                    var identsKey = _keys.Idents(groupKey);
                    var sid = GuidHelper.ToNString(sessionId);
                    var identityKey = MainLicenseGroupPolicy.CreateIdentityKey(selfIdentity, supportsMultipleSessions);

                    var existingSid = await _database.HashGetAsync(sessionsKey, sid);

                    // Cancellation is checked after each Redis read, before the next step acts on
                    // its result.
                    operationToken.ThrowIfCancellationRequested();

                    // A session already in the sessions hash is a repeat call: it gets the stored
                    // lease back, evicts nobody and commits nothing.
                    if (existingSid.HasValue)
                    {
                        var existingLease = await GetRequiredLeaseAsync(groupKey, operationToken);

                        return new MainLicenseStoreAcquireResult
                        {
                            IsSelfIdentityLimitExceeded = false,
                            SessionIdToEvict = Guid.Empty,
                            Lease = existingLease
                        };
                    }

                    var sessionIdToEvict = Guid.Empty;
                    var oldSid = await _database.HashGetAsync(identsKey, identityKey);

                    operationToken.ThrowIfCancellationRequested();

                    // The identity already has a session, so the group keeps its lease and this
                    // session takes the identity over. Example: identity X maps to session A and
                    // session B acquires; the commit removes A from the sessions hash and A is
                    // returned in SessionIdToEvict.
                    if (oldSid.HasValue)
                    {
                        var existingLease = await GetRequiredLeaseAsync(groupKey, operationToken);
                        var replacementSid = (string)oldSid;

                        // A case-insensitive match means the same session, so nothing is evicted;
                        // an unparseable old id turns into Guid.Empty through ParseGuid.
                        if (!string.Equals(replacementSid, sid, StringComparison.OrdinalIgnoreCase))
                        {
                            sessionIdToEvict = ParseGuid(replacementSid);
                        }

                        // The old session id is passed as the expected owner, so the commit fails
                        // if the identity moved to another session after it was read.
                        await CommitSessionAsync(
                            groupKey,
                            lockValue,
                            sid,
                            identityKey,
                            replacementSid,
                            existingLease,
                            newLease: false,
                            releaseLicense,
                            operationToken);

                        return new MainLicenseStoreAcquireResult
                        {
                            IsSelfIdentityLimitExceeded = false,
                            SessionIdToEvict = sessionIdToEvict,
                            Lease = existingLease
                        };
                    }

                    var identityCount = await _database.HashLengthAsync(identsKey);

                    operationToken.ThrowIfCancellationRequested();

                    // A new identity is refused once the idents hash holds 21 or more entries; no
                    // lease is acquired or committed then, and the commit script repeats the same
                    // check.
                    if (identityCount >= 21)
                    {
                        return new MainLicenseStoreAcquireResult
                        {
                            IsSelfIdentityLimitExceeded = true,
                            SessionIdToEvict = Guid.Empty
                        };
                    }

                    var memberCount = await _database.HashLengthAsync(sessionsKey);

                    operationToken.ThrowIfCancellationRequested();

                    // Only the first session of an empty group calls acquireLicense; later
                    // sessions share the stored lease, which must exist. Example: a sessions hash
                    // of length 0 gives newLease true and a fresh lease, while length 2 reads the
                    // lease hash.
                    var newLease = memberCount == 0;
                    var lease = newLease ? await acquireLicense(operationToken) : await GetRequiredLeaseAsync(groupKey, operationToken);

                    await CommitSessionAsync(
                        groupKey,
                        lockValue,
                        sid,
                        identityKey,
                        oldSid: string.Empty,
                        lease: lease,
                        newLease: newLease,
                        releaseLicense,
                        operationToken);

                    return new MainLicenseStoreAcquireResult
                    {
                        IsSelfIdentityLimitExceeded = false,
                        SessionIdToEvict = Guid.Empty,
                        Lease = lease
                    };
                },
                cancellationToken);

            // A refused session never joined the group, so the binding written at the start is
            // removed once the lock run has finished.
            if (result.IsSelfIdentityLimitExceeded)
            {
                await DeleteSessionBindingAsync(sessionId, cancellationToken);
            }

            return result;
        }

        /// <summary>
        /// Resolves the session's group from its binding, then returns that group's lease only if
        /// the session is still in its sessions hash; an unbound session or a non-member gives
        /// null.
        /// </summary>
        public async Task<LicenseLease> GetSessionLeaseAsync(Guid sessionId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (sessionId == Guid.Empty) throw new ArgumentException("SessionId is empty.", nameof(sessionId));

            var binding = await ReadSessionBindingAsync(sessionId, cancellationToken);

            if (!binding.HasValue)
            {
                return null;
            }

            // The membership check and the lease read run in one script, so both see the same
            // state without taking the group lock.
            var values = (RedisValue[])await _database.ScriptEvaluateAsync(@"
if not redis.call('HGET', KEYS[1], ARGV[1]) then
    return {}
end

return redis.call('HMGET', KEYS[2], ARGV[2], ARGV[3], ARGV[4])
",
                new RedisKey[] { _keys.Sessions(binding.Value), _keys.MainLease(binding.Value) },
                new RedisValue[] { GuidHelper.ToNString(sessionId), FIELD_LEASE_ID, FIELD_LICENSE_TYPE, FIELD_LICENSE_ID });

            cancellationToken.ThrowIfCancellationRequested();

            // An empty array means the session is not a member; a member of a group without lease
            // fields gets three nil values, which ParseLease turns into null.
            if (values == null || values.Length == 0)
            {
                return null;
            }

            if (values.Length != 3)
            {
                throw new InvalidOperationException("Invalid main license lease payload.");
            }

            return ParseLease(values[0], values[1], values[2]);
        }

        /// <summary>
        /// Lists the group's session ids only while the stored LeaseId equals leaseId, so a caller
        /// holding another lease id gets an empty list; ids that fail ParseGuid are skipped.
        /// </summary>
        public async Task<IReadOnlyCollection<Guid>> GetLeaseSessionIdsAsync(
            MainLicenseGroupKey groupKey,
            Guid leaseId,
            CancellationToken cancellationToken = default)
        {
            if (leaseId == Guid.Empty) throw new ArgumentException("LeaseId is empty.", nameof(leaseId));

            cancellationToken.ThrowIfCancellationRequested();

            var result = await _database.ScriptEvaluateAsync(@"
if redis.call('HGET', KEYS[2], ARGV[1]) ~= ARGV[2] then
    return {}
end

return redis.call('HKEYS', KEYS[1])
", new RedisKey[] { _keys.Sessions(groupKey), _keys.MainLease(groupKey) }, new RedisValue[]
{
    FIELD_LEASE_ID,
    GuidHelper.ToNString(leaseId)
});

            cancellationToken.ThrowIfCancellationRequested();

            var rawSessionIds = (RedisValue[])result;
            var sessionIds = new List<Guid>(rawSessionIds.Length);

            foreach (RedisValue rawSessionId in rawSessionIds)
            {
                var sessionId = ParseGuid(rawSessionId);
                if (sessionId != Guid.Empty)
                {
                    sessionIds.Add(sessionId);
                }
            }

            return sessionIds;
        }

        /// <summary>
        /// Removes the session from its group and, when it is the last member, releases the shared
        /// lease through releaseLicense and deletes the group's keys; a session without a binding
        /// returns at once.
        /// </summary>
        public async Task ReleaseAsync(Guid sessionId, Func<LicenseLease, CancellationToken, Task> releaseLicense, CancellationToken cancellationToken = default)
        {
            if (sessionId == Guid.Empty) throw new ArgumentException("SessionId is empty.", nameof(sessionId));
            if (releaseLicense == null) throw new ArgumentNullException(nameof(releaseLicense));

            var groupKey = await ReadSessionBindingAsync(sessionId, cancellationToken);
            
            if (!groupKey.HasValue)
            {
                return;
            }

            var lockKey = _keys.MainLicenseLock(groupKey.Value);
            await RedisLockRunner.RunWithAutoRenewAsync(
                _database,
                lockKey,
                _options.LockTtl,
                _options.LockRetryCount,
                _options.LockRetryDelayMs,
                async (lockValue, operationToken) =>
                {
                    var sessionsKey = _keys.Sessions(groupKey.Value);
                    var identsKey = _keys.Idents(groupKey.Value);
                    var leaseKey = _keys.MainLease(groupKey.Value);
                    var sid = GuidHelper.ToNString(sessionId);
                    // Removes the session in one step unless it is the last member. Returns -2 on
                    // a lost lock, -1 if the session isn't in the group, 0 if it is the only
                    // member (left in place so the delete script can check it), or else the count
                    // left. The identity entry is deleted only while it still points at this
                    // session, since a newer session may have taken it over.
                    var removeResult = (long)await _database.ScriptEvaluateAsync(@"
if redis.call('GET', KEYS[3]) ~= ARGV[2] then
    return -2
end

local identity = redis.call('HGET', KEYS[1], ARGV[1])
if not identity then
    return -1
end

local memberCount = redis.call('HLEN', KEYS[1])
if memberCount == 1 then
    return 0
end

local identitySession = redis.call('HGET', KEYS[2], identity)
redis.call('HDEL', KEYS[1], ARGV[1])
if identitySession == ARGV[1] then
    redis.call('HDEL', KEYS[2], identity)
end

return memberCount - 1
", new RedisKey[] { sessionsKey, identsKey, lockKey },
                        new RedisValue[] { sid, lockValue });

                    if (removeResult == LOCK_LOST)
                    {
                        throw new InvalidOperationException("Redis lock ownership was lost.");
                    }

                    // Other members remain, so the lease stays. Example: with sessions A and B,
                    // releasing A returns 1 and ends here; releasing B afterwards returns 0.
                    if (removeResult > 0)
                    {
                        return;
                    }

                    operationToken.ThrowIfCancellationRequested();

                    // A session missing from the group goes on to release the lease only when the
                    // group has no members at all, which clears a lease left without sessions.
                    if (removeResult == SESSION_NOT_FOUND)
                    {
                        var remainingCount = await _database.HashLengthAsync(sessionsKey);

                        operationToken.ThrowIfCancellationRequested();

                        if (remainingCount > 0)
                        {
                            return;
                        }
                    }

                    // The lease is released before the keys are deleted; if releaseLicense throws,
                    // the group's keys are left as they are.
                    var lease = await ReadStoredLeaseAsync(groupKey.Value, operationToken);
                    if (lease != null)
                    {
                        await releaseLicense(lease, operationToken);
                    }

                    operationToken.ThrowIfCancellationRequested();

                    // Deletes the sessions, idents and lease keys when the group is empty or holds
                    // only this session; any other member count or member returns -1, because
                    // another session joined during the release, and that throws below.
                    var deleteResult = (long)await _database.ScriptEvaluateAsync(@"
if redis.call('GET', KEYS[4]) ~= ARGV[2] then
    return -2
end

local memberCount = redis.call('HLEN', KEYS[1])
if memberCount == 0 then
    redis.call('DEL', KEYS[1], KEYS[2], KEYS[3])
    return 1
end

if memberCount ~= 1 or not redis.call('HGET', KEYS[1], ARGV[1]) then
    return -1
end

redis.call('DEL', KEYS[1], KEYS[2], KEYS[3])
return 1
",
                        new RedisKey[] { sessionsKey, identsKey, leaseKey, lockKey },
                        new RedisValue[] { sid, lockValue });

                    if (deleteResult == LOCK_LOST)
                    {
                        throw new InvalidOperationException("Redis lock ownership was lost.");
                    }

                    if (deleteResult < 0)
                    {
                        throw new InvalidOperationException("Main license group changed while releasing its lease.");
                    }
                },
                cancellationToken);

            // CancellationToken.None lets the binding removal run even if the caller's token was
            // cancelled during the release.
            await DeleteSessionBindingAsync(sessionId, CancellationToken.None);
        }

        /// <summary>
        /// Used on paths where the group already has members, so a missing lease hash there is a
        /// broken state and throws.
        /// </summary>
        private async Task<LicenseLease> GetRequiredLeaseAsync(MainLicenseGroupKey groupKey, CancellationToken cancellationToken)
        {
            return await ReadStoredLeaseAsync(groupKey, cancellationToken) ?? throw new InvalidOperationException("Main license lease not found.");
        }

        /// <summary>
        /// Null Login or DatabaseName are written as empty strings, so they read back as empty and
        /// not as null.
        /// </summary>
        private async Task WriteSessionBindingAsync(Guid sessionId, MainLicenseGroupKey groupKey, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await _database.HashSetAsync(_keys.MainLicenseBinding(sessionId), new[]
            {
                new HashEntry(FIELD_LOGIN, groupKey.Login ?? string.Empty),
                new HashEntry(FIELD_DATABASE_NAME, groupKey.DatabaseName ?? string.Empty),
                new HashEntry(FIELD_LICENSE_TYPE, groupKey.LicenseType.ToString(CultureInfo.InvariantCulture))
            });

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Returns null only when all three binding fields are absent; a partial binding or a
        /// LicenseType that isn't an invariant integer throws.
        /// </summary>
        private async Task<MainLicenseGroupKey?> ReadSessionBindingAsync(Guid sessionId, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var values = await _database.HashGetAsync(
                _keys.MainLicenseBinding(sessionId),
                new RedisValue[] { FIELD_LOGIN, FIELD_DATABASE_NAME, FIELD_LICENSE_TYPE });

            cancellationToken.ThrowIfCancellationRequested();

            if (values.Length != 3)
            {
                throw new InvalidOperationException("Invalid main license session binding payload.");
            }

            var hasLogin = values[0].HasValue;
            var hasDatabase = values[1].HasValue;
            var hasLicenseType = values[2].HasValue;

            if (!hasLogin && !hasDatabase && !hasLicenseType)
            {
                return null;
            }

            if (!hasLogin || !hasDatabase || !hasLicenseType)
            {
                throw new InvalidOperationException("Main license session binding payload is incomplete.");
            }

            if (!int.TryParse((string)values[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var licenseType))
            {
                throw new InvalidOperationException("Invalid main license session binding LicenseType.");
            }

            return new MainLicenseGroupKey
            {
                Login = values[0],
                DatabaseName = values[1],
                LicenseType = licenseType
            };
        }

        private async Task DeleteSessionBindingAsync(Guid sessionId, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await _database.KeyDeleteAsync(_keys.MainLicenseBinding(sessionId));

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Validates the lease and applies the join in one script that checks lock, membership,
        /// identity owner, identity limit and lease before any write, returning 1 on success, -2 on
        /// a lost lock or -3 when the group changed. On any failure it may release a newly acquired
        /// lease before rethrowing.
        /// </summary>
        private async Task CommitSessionAsync(
            MainLicenseGroupKey groupKey,
            string lockValue,
            string sid,
            string identityKey,
            string oldSid,
            LicenseLease lease,
            bool newLease,
            Func<LicenseLease, CancellationToken, Task> releaseLicense,
            CancellationToken cancellationToken)
        {
            // True while the script surely has not written: before it runs, and after it returns
            // -2 or -3. It is set false just before the call, because a call that throws leaves
            // the outcome unknown.
            var commitNotApplied = true;

            try
            {
                if (lease == null) throw new InvalidOperationException("Acquire license returned null lease.");
                if (lease.LeaseId == Guid.Empty) throw new InvalidOperationException("Acquire license returned an empty LeaseId.");

                cancellationToken.ThrowIfCancellationRequested();

                commitNotApplied = false;
                var commitResult = (long)await _database.ScriptEvaluateAsync(@"
if redis.call('GET', KEYS[4]) ~= ARGV[1] then
    return -2
end

if redis.call('HGET', KEYS[1], ARGV[2]) then
    return -3
end

local oldSid = redis.call('HGET', KEYS[2], ARGV[3]) or ''
if oldSid ~= ARGV[4] then
    return -3
end
if oldSid == '' and redis.call('HLEN', KEYS[2]) >= 21 then
    return -3
end

-- Read all hashes before writing: a wrong Redis type must not leave a partial update.
local storedLease = redis.call('HMGET', KEYS[3], 'LeaseId', 'LicenseType', 'LicenseId')
if ARGV[5] == '1' then
    if redis.call('HLEN', KEYS[1]) ~= 0 then
        return -3
    end
else
    if storedLease[1] ~= ARGV[6] or storedLease[2] ~= ARGV[7] or storedLease[3] ~= ARGV[8] then
        return -3
    end
end

if ARGV[5] == '1' then
    redis.call('HSET', KEYS[3], 'LeaseId', ARGV[6], 'LicenseType', ARGV[7], 'LicenseId', ARGV[8])
end
if oldSid ~= '' and string.lower(oldSid) ~= ARGV[2] then
    redis.call('HDEL', KEYS[1], oldSid)
end
redis.call('HSET', KEYS[2], ARGV[3], ARGV[2])
redis.call('HSET', KEYS[1], ARGV[2], ARGV[3])
return 1
",
                    new RedisKey[] { _keys.Sessions(groupKey), _keys.Idents(groupKey), _keys.MainLease(groupKey), _keys.MainLicenseLock(groupKey) },
                    new RedisValue[]
                    {
                        lockValue,
                        sid,
                        identityKey,
                        oldSid,
                        newLease ? "1" : "0",
                        GuidHelper.ToNString(lease.LeaseId),
                        lease.LicenseType.ToString(CultureInfo.InvariantCulture),
                        GuidHelper.ToNString(lease.LicenseId)
                    });

                commitNotApplied = commitResult == LOCK_LOST || commitResult == -3L;

                if (commitResult == LOCK_LOST)
                {
                    throw new InvalidOperationException("Redis lock ownership was lost.");
                }

                // Any result other than 1 or -2 means the group changed after it was read under
                // the lock.
                if (commitResult != 1)
                {
                    throw new InvalidOperationException("Main license group changed while acquiring its lease.");
                }
            }
            catch (Exception acquireException)
            {
                if (newLease && lease != null)
                {
                    // Only a lease acquired by this call is released. If the commit may have been
                    // applied, the lease is released only when CanCompensateAcquireAsync finds it
                    // is not the lease of a group with members.
                    var canCompensateAcquire = commitNotApplied
                        || await CanCompensateAcquireAsync(groupKey, lockValue, sid, lease);

                    if (canCompensateAcquire)
                    {
                        await TryCompensateFailedAcquireAsync(lease, releaseLicense, acquireException);
                    }
                }

                // The original exception is rethrown whether compensation ran, was skipped or
                // failed.
                throw;
            }
        }

        /// <summary>
        /// Returns true when the given lease is not the stored lease of a group with members, so
        /// releasing it leaves no member without a lease. The script first deletes the lock key if
        /// it still holds lockValue. If Redis can't be queried, it logs and returns false, so an
        /// unknown outcome keeps the lease.
        /// </summary>
        private async Task<bool> CanCompensateAcquireAsync(
            MainLicenseGroupKey groupKey,
            string lockValue,
            string sid,
            LicenseLease lease)
        {
            try
            {
                var unchanged = (long)await _database.ScriptEvaluateAsync(@"
if redis.call('GET', KEYS[1]) == ARGV[1] then
    redis.call('DEL', KEYS[1])
end

if redis.call('HGET', KEYS[2], 'LeaseId') == ARGV[2] and redis.call('HLEN', KEYS[3]) > 0 then
    return 0
end
return 1
", new RedisKey[]
{
    _keys.MainLicenseLock(groupKey),
    _keys.MainLease(groupKey),
    _keys.Sessions(groupKey)
}, new RedisValue[]
{
    lockValue,
    GuidHelper.ToNString(lease.LeaseId)
});

                return unchanged == 1;
            }
            catch (Exception inspectionException)
            {
                Logger.Error(new InvalidOperationException(
                    $"Unable to determine main license acquire outcome; lease retained. SessionId {sid}, LeaseId {lease.LeaseId}, LicenseId {lease.LicenseId}.",
                    inspectionException));
                return false;
            }
        }

        /// <summary>
        /// Releases with CancellationToken.None and only logs a release error, so the caller's
        /// rethrow still reports the acquire failure.
        /// </summary>
        private static async Task TryCompensateFailedAcquireAsync(
            LicenseLease lease,
            Func<LicenseLease, CancellationToken, Task> releaseLicense,
            Exception acquireException)
        {
            try
            {
                await releaseLicense(lease, CancellationToken.None);
            }
            catch (Exception releaseException)
            {
                Logger.Error(new InvalidOperationException(
                    $"Failed to compensate main license acquire. LeaseId {lease.LeaseId}, LicenseId {lease.LicenseId}, LicenseType {lease.LicenseType}, AcquireError {acquireException.GetType().Name}.",
                    releaseException));
            }
        }

        /// <summary>
        /// Reads the group's lease hash; the result is null when none of the three fields is set.
        /// </summary>
        private async Task<LicenseLease> ReadStoredLeaseAsync(MainLicenseGroupKey groupKey, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var values = await _database.HashGetAsync(_keys.MainLease(groupKey), new RedisValue[]
            {
                FIELD_LEASE_ID,
                FIELD_LICENSE_TYPE,
                FIELD_LICENSE_ID
            });

            cancellationToken.ThrowIfCancellationRequested();

            if (values.Length != 3)
            {
                throw new InvalidOperationException("Invalid main license lease payload.");
            }

            return ParseLease(values[0], values[1], values[2]);
        }

        /// <summary>
        /// All three fields blank gives null, and some blank throws. LeaseId must be a non-empty
        /// N-format GUID, LicenseType an invariant integer, and LicenseId any N-format GUID, all
        /// zeros included. Example: a LeaseId stored with hyphens fails ParseGuid, becomes
        /// Guid.Empty and throws as invalid.
        /// </summary>
        private static LicenseLease ParseLease(string leaseIdValue, string licenseTypeValue, string licenseIdValue)
        {
            var hasLeaseId = !string.IsNullOrWhiteSpace(leaseIdValue);
            var hasLicenseType = !string.IsNullOrWhiteSpace(licenseTypeValue);
            var hasLicenseId = !string.IsNullOrWhiteSpace(licenseIdValue);

            if (!hasLeaseId && !hasLicenseType && !hasLicenseId)
            {
                return null;
            }

            if (!hasLeaseId || !hasLicenseType || !hasLicenseId)
            {
                throw new InvalidOperationException("Main license lease payload is incomplete.");
            }

            var leaseId = ParseGuid(leaseIdValue);
            if (leaseId == Guid.Empty)
            {
                throw new InvalidOperationException("Invalid main lease LeaseId.");
            }

            if (!int.TryParse(licenseTypeValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var licenseType))
            {
                throw new InvalidOperationException("Invalid main lease LicenseType.");
            }

            if (!Guid.TryParseExact(licenseIdValue, "N", out var licenseId))
            {
                throw new InvalidOperationException("Invalid main lease LicenseId.");
            }

            return new LicenseLease(leaseId, licenseId, licenseType);
        }

        /// <summary>
        /// Maps blank or non-N-format text, such as a hyphenated GUID, to Guid.Empty instead of
        /// throwing; callers treat Empty as absent or invalid.
        /// </summary>
        private static Guid ParseGuid(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return Guid.Empty;
            if (!Guid.TryParseExact(value, "N", out var guid)) return Guid.Empty;
            return guid;
        }
    }
}
