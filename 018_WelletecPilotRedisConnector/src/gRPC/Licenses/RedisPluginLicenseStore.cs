/*
 * Keeps per-session plugin license leases in Redis so several acquires of the same license type
 * share one lease. Each session has a hash whose fields are license type numbers and whose values
 * are serialized PluginLeaseEntry records with a reference count. AcquireAsync, ReleaseAsync and
 * ReleaseAllAsync each run their read-modify-write inside RedisLockRunner.RunWithAutoRenewAsync on
 * the same per-session lock key. AcquireAsync and ReleaseAsync call the caller's delegates only
 * when a count starts or ends at zero, while ReleaseAllAsync releases every entry. InitializeAsync
 * must run first, since it supplies the IDatabase all three use.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.LicenseCoreShared.gRPC;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.gRPC.Licenses;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector.gRPC.Licenses
{
    public sealed class RedisPluginLicenseStore : IPluginLicenseStore, IStartupInitializable
    {
        #region Fields

        /// <summary>
        /// Static because the static compensation helper uses it to log release failures.
        /// </summary>
        private static readonly IRedisLogger Logger = RedisLogger.GetLogger();

        private readonly IRedisConnectionMultiplexerHolder _connectionMultiplexerHolder;
        private readonly IRedisValueSerializer _serializer;
        private readonly RedisLockOptions _lockOptions;
        private readonly RedisKeySpace _keys;

        /// <summary>
        /// Null until InitializeAsync runs; every public operation reads it.
        /// </summary>
        private IDatabase _database;

        #endregion

        #region ctor

        public RedisPluginLicenseStore(IRedisConnectionMultiplexerHolder connectionMultiplexerHolder, IRedisValueSerializer serializer, RedisLockOptions lockOptions, RedisKeySpace keys)
        {
            _connectionMultiplexerHolder = connectionMultiplexerHolder;
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));

            // Lock settings are checked once here: TTL above zero, at least one retry and a
            // non-negative delay, so a retry count of 0 throws ArgumentOutOfRangeException.
            if (lockOptions == null) throw new ArgumentNullException(nameof(lockOptions));
            if (lockOptions.LockTtl <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(RedisLockOptions.LockTtl));
            if (lockOptions.LockRetryCount <= 0) throw new ArgumentOutOfRangeException(nameof(RedisLockOptions.LockRetryCount));
            if (lockOptions.LockRetryDelayMs < 0) throw new ArgumentOutOfRangeException(nameof(RedisLockOptions.LockRetryDelayMs));
            _lockOptions = lockOptions;
            _keys = keys ?? throw new ArgumentNullException(nameof(keys));
        }

        #endregion

        #region IStartupInitializable

        /// <summary>
        /// Explicit implementation, so it is reachable only through IStartupInitializable; it
        /// completes synchronously.
        /// </summary>
        Task IStartupInitializable.InitializeAsync()
        {
            _database = _connectionMultiplexerHolder.Multiplexer.GetDatabase();
            return Task.CompletedTask;
        }

        #endregion

        #region IPluginLicenseStore

        /// <summary>
        /// The delegate returns false only when the session's state key is not "1"; otherwise it
        /// returns true or throws.
        /// </summary>
        public Task<bool> AcquireAsync(Guid sessionId, int licenseType, Func<CancellationToken, Task<LicenseLease>> acquireLicense, Func<LicenseLease, CancellationToken, Task> releaseLicense, CancellationToken cancellationToken = default)
        {
            if (sessionId == Guid.Empty) throw new ArgumentException("SessionId is empty.", nameof(sessionId));
            if (acquireLicense == null) throw new ArgumentNullException(nameof(acquireLicense));
            if (releaseLicense == null) throw new ArgumentNullException(nameof(releaseLicense));

            return RedisLockRunner.RunWithAutoRenewAsync(
                _database,
                _keys.PluginLock(sessionId),
                _lockOptions.LockTtl,
                _lockOptions.LockRetryCount,
                _lockOptions.LockRetryDelayMs,
                async operationToken =>
                {
                    // The session must be marked alive with the value "1"; a missing key or any
                    // other value stops here before any license is taken.
                    var sessionAlive = await _database.StringGetAsync(_keys.SessionState(sessionId));
                    // Each Redis read is followed by a cancellation check, so a cancelled
                    // operation stops before it writes.
                    operationToken.ThrowIfCancellationRequested();
                    if (sessionAlive != "1") return false;

                    var pluginsKey = _keys.PluginHash(sessionId);
                    // The field is the license type in invariant digits, so 7 becomes "7", which
                    // ParseLicenseType later reads back.
                    var field = licenseType.ToString(CultureInfo.InvariantCulture);
                    var existing = await _database.HashGetAsync(pluginsKey, field);
                    operationToken.ThrowIfCancellationRequested();

                    // A lease already held for this type is shared: its count goes from, say, 2 to
                    // 3, and acquireLicense is not called.
                    if (existing.HasValue)
                    {
                        var entry = DeserializeEntry(existing);
                        entry.RefCount++;
                        await _database.HashSetAsync(pluginsKey, field, _serializer.Serialize(entry));
                        return true;
                    }

                    // Only the first acquire of a type calls the caller's acquire delegate; an
                    // exception from it propagates with nothing stored.
                    var lease = await acquireLicense(operationToken);
                    await PersistAcquiredLeaseAsync(lease, licenseType, pluginsKey, field, releaseLicense);
                    return true;
                },
                cancellationToken);
        }

        /// <summary>
        /// Reverses one AcquireAsync: a missing field is a no-op, a count above one is decremented,
        /// and only the last holder releases the real lease.
        /// </summary>
        public Task ReleaseAsync(Guid sessionId, int licenseType, Func<LicenseLease, CancellationToken, Task> releaseLicense, CancellationToken cancellationToken = default)
        {
            if (sessionId == Guid.Empty) throw new ArgumentException("SessionId is empty.", nameof(sessionId));
            if (releaseLicense == null) throw new ArgumentNullException(nameof(releaseLicense));

            return RedisLockRunner.RunWithAutoRenewAsync(
                _database,
                _keys.PluginLock(sessionId),
                _lockOptions.LockTtl,
                _lockOptions.LockRetryCount,
                _lockOptions.LockRetryDelayMs,
                async operationToken =>
                {
                    var pluginsKey = _keys.PluginHash(sessionId);
                    var field = licenseType.ToString(CultureInfo.InvariantCulture);
                    var existing = await _database.HashGetAsync(pluginsKey, field);
                    operationToken.ThrowIfCancellationRequested();
                    if (!existing.HasValue) return;

                    var entry = DeserializeEntry(existing);
                    if (entry.RefCount > 1)
                    {
                        entry.RefCount--;
                        await _database.HashSetAsync(pluginsKey, field, _serializer.Serialize(entry));
                        return;
                    }

                    // The lease is rebuilt from the stored ids and the caller's licenseType,
                    // because the entry does not store the type.
                    var lease = new LicenseLease(entry.LeaseId, entry.LicenseId, licenseType);
                    await releaseLicense(lease, operationToken);
                    // The field is deleted only after releaseLicense succeeds, so a failing
                    // release leaves the entry for a later attempt.
                    await _database.HashDeleteAsync(pluginsKey, field);
                },
                cancellationToken);
        }

        /// <summary>
        /// Releases every stored lease for the session regardless of its count; an empty hash does
        /// nothing.
        /// </summary>
        public Task ReleaseAllAsync(Guid sessionId, Func<LicenseLease, CancellationToken, Task> releaseLicense, CancellationToken cancellationToken = default)
        {
            if (sessionId == Guid.Empty) throw new ArgumentException("SessionId is empty.", nameof(sessionId));
            if (releaseLicense == null) throw new ArgumentNullException(nameof(releaseLicense));

            return RedisLockRunner.RunWithAutoRenewAsync(
                _database,
                _keys.PluginLock(sessionId),
                _lockOptions.LockTtl,
                _lockOptions.LockRetryCount,
                _lockOptions.LockRetryDelayMs,
                async operationToken =>
                {
                    var pluginsKey = _keys.PluginHash(sessionId);
                    var pluginEntries = await _database.HashGetAllAsync(pluginsKey);
                    operationToken.ThrowIfCancellationRequested();

                    foreach (var pluginEntry in pluginEntries)
                    {
                        operationToken.ThrowIfCancellationRequested();
                        // The license type comes from the field name because entries do not store
                        // it.
                        var licenseType = ParseLicenseType(pluginEntry.Name);
                        var entry = DeserializeEntry(pluginEntry.Value);
                        await releaseLicense(new LicenseLease(entry.LeaseId, entry.LicenseId, licenseType), operationToken);
                        // Each field is removed right after its own release, so if one release
                        // throws, fields already handled are gone and the rest remain.
                        await _database.HashDeleteAsync(pluginsKey, pluginEntry.Name);
                    }
                },
                cancellationToken);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Rejects a null result or a count below one with InvalidOperationException, so callers
        /// can rely on RefCount being at least 1.
        /// </summary>
        private PluginLeaseEntry DeserializeEntry(RedisValue value)
        {
            var entry = _serializer.Deserialize<PluginLeaseEntry>(value);
            if (entry == null || entry.RefCount < 1) throw new InvalidOperationException("Invalid plugin license entry.");
            return entry;
        }

        /// <summary>
        /// Accepts only an integer field name in invariant culture, so "7" gives 7; anything else
        /// throws InvalidOperationException.
        /// </summary>
        private static int ParseLicenseType(RedisValue value)
        {
            if (value.HasValue && int.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var licenseType))
            {
                return licenseType;
            }

            throw new InvalidOperationException("Invalid plugin license type.");
        }

        /// <summary>
        /// Checks the new lease and stores it with count 1; if a check or the Redis write fails, a
        /// non-null lease is handed back through compensation and the original exception is
        /// rethrown.
        /// </summary>
        private async Task PersistAcquiredLeaseAsync(LicenseLease lease, int licenseType, RedisKey pluginsKey, RedisValue field, Func<LicenseLease, CancellationToken, Task> releaseLicense)
        {
            try
            {
                if (lease == null) throw new InvalidOperationException("Acquire license returned null lease.");
                // The hash field comes from licenseType, so a lease of another type would be
                // stored under the wrong field; it is refused instead.
                if (lease.LicenseType != licenseType) throw new InvalidOperationException("Plugin acquire returned lease with unexpected LicenseType.");
                var entry = new PluginLeaseEntry
                {
                    LeaseId = lease.LeaseId,
                    LicenseId = lease.LicenseId,
                    RefCount = 1
                };

                await _database.HashSetAsync(pluginsKey, field, _serializer.Serialize(entry));
            }
            catch (Exception exception)
            {
                if (lease != null)
                {
                    await TryCompensateFailedAcquireAsync(lease, releaseLicense, exception);
                }

                // A bare throw keeps the original exception and stack trace after compensation.
                throw;
            }
        }

        /// <summary>
        /// Uses CancellationToken.None so the release runs even if the operation token is already
        /// cancelled; a release error is only logged, never thrown, so the acquire error stays the
        /// one callers see.
        /// </summary>
        private static async Task TryCompensateFailedAcquireAsync(LicenseLease lease, Func<LicenseLease, CancellationToken, Task> releaseLicense, Exception acquireException)
        {
            try
            {
                await releaseLicense(lease, CancellationToken.None);
            }
            catch (Exception releaseException)
            {
                Logger.Error(new InvalidOperationException(
                    $"Failed to compensate plugin license acquire. " +
                    $"LeaseId {lease.LeaseId}, LicenseId {lease.LicenseId}, LicenseType {lease.LicenseType}, AcquireError {acquireException.GetType().Name}.",
                    releaseException));
            }
        }

        #endregion

        /// <summary>
        /// Value stored per license type field; RefCount counts the acquires sharing one lease.
        /// </summary>
        [ProtoBuf.ProtoContract]
        private sealed class PluginLeaseEntry
        {
            [ProtoBuf.ProtoMember(1)]
            public Guid LeaseId { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public Guid LicenseId { get; set; }

            [ProtoBuf.ProtoMember(3)]
            public int RefCount { get; set; }
        }
    }
}
