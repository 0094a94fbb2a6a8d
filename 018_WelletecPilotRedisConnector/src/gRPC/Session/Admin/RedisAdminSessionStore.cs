/*
 * Keeps admin sessions in Redis as three parts per session: a state string key holding "1", a hash
 * of session fields, and a shared sorted set of session ids scored by last-seen Unix milliseconds.
 * CreateAsync writes all three in one Lua script under a single TTL, and TouchAsync later extends
 * that TTL and rescores the id. GetAsync and IsActiveAsync read the state key first to decide
 * whether the session still exists, and CloseAsync removes the keys and set entries atomically.
 * InitializeAsync must run before any other method, since it sets the database handle they all
 * use.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.gRPC.Sessions;
using Welletec.Pilot.Server.Core.gRPC.Sessions.Admin;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector.gRPC.Session.Admin
{
    public sealed class RedisAdminSessionStore : IAdminSessionStore, IStartupInitializable
    {
        /// <summary>
        /// These hash field names must match the literal 'LastSeenUtcTicks' inside the TouchAsync
        /// script, so renaming one means editing the script too.
        /// </summary>
        private const string FIELD_LOGIN = "Login";
        private const string FIELD_SESSION_ID = "SessionId";
        private const string FIELD_LAST_SEEN_UTC_TICKS = "LastSeenUtcTicks";

        private readonly IRedisConnectionMultiplexerHolder _connectionMultiplexerHolder;
        private readonly SessionStoreOptions _options;
        private readonly RedisKeySpace _keys;

        /// <summary>
        /// Stays null until InitializeAsync runs, so every data method fails if called earlier.
        /// </summary>
        private IDatabase _database;

        public RedisAdminSessionStore(
            IRedisConnectionMultiplexerHolder connectionMultiplexerHolder,
            SessionStoreOptions options,
            RedisKeySpace keys)
        {
            _connectionMultiplexerHolder = connectionMultiplexerHolder ?? throw new ArgumentNullException(nameof(connectionMultiplexerHolder));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _keys = keys ?? throw new ArgumentNullException(nameof(keys));

            // A zero or negative TTL would make the PX and PEXPIRE arguments in the scripts
            // meaningless, so it is rejected up front.
            if (_options.SessionTtl <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(_options.SessionTtl));
            }

            // The touch interval must lie strictly between zero and the TTL, for example 1 minute
            // against a 30-minute TTL, or a session could expire before a throttled touch is
            // allowed to renew it.
            if (_options.ActivityTouchInterval <= TimeSpan.Zero ||
                _options.ActivityTouchInterval >= _options.SessionTtl)
            {
                throw new ArgumentOutOfRangeException(nameof(_options.ActivityTouchInterval));
            }
        }

        Task IStartupInitializable.InitializeAsync()
        {
            _database = _connectionMultiplexerHolder.Multiplexer.GetDatabase();
            return Task.CompletedTask;
        }

        public async Task CreateAsync(AdminSessionRecord session, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            if (session.SessionId == Guid.Empty)
            {
                throw new ArgumentException("SessionId is empty.", nameof(session));
            }

            if (string.IsNullOrWhiteSpace(session.Login))
            {
                throw new ArgumentException("Login is required.", nameof(session));
            }

            // Ticks go into the hash so GetAsync can rebuild the exact DateTime, while the
            // millisecond form becomes the sorted-set score compared in TouchAsync.
            var utcTicks = session.LastSeenUtc.Ticks;
            var lastSeenMs = session.LastSeenUtc.ToUnixTimeMilliseconds();

            var stateKey = _keys.AdminSessionState(session.SessionId);
            var itemsKey = _keys.AdminSessionItems(session.SessionId);
            var aliveKey = _keys.AdminSessionsAlive();

            // unpack(ARGV, 5) passes only the field/value pairs from the fifth argument onward to
            // HMSET, while ARGV[3] and ARGV[4] feed ZADD as member and score. The state value "1"
            // is what IsActiveAsync and TouchAsync test for. The checked cast throws
            // OverflowException instead of wrapping if the TTL in milliseconds exceeds a long. The
            // sorted set itself gets no expiry.
            await _database.ScriptEvaluateAsync(@"
redis.call('SET', KEYS[1], ARGV[1], 'PX', ARGV[2])
redis.call('HMSET', KEYS[2], unpack(ARGV, 5))
redis.call('PEXPIRE', KEYS[2], ARGV[2])
redis.call('ZADD', KEYS[3], ARGV[4], ARGV[3])
return 1
",
                new RedisKey[]
                {
                    stateKey,
                    itemsKey,
                    aliveKey
                },
                new RedisValue[]
                {
                    "1",
                    checked((long)_options.SessionTtl.TotalMilliseconds),
                    session.SessionId.ToNString(),
                    lastSeenMs,
                    FIELD_SESSION_ID,
                    session.SessionId.ToNString(),
                    FIELD_LOGIN,
                    session.Login,
                    FIELD_LAST_SEEN_UTC_TICKS,
                    utcTicks.ToString(CultureInfo.InvariantCulture)
                });
        }

        public async Task<AdminSessionRecord> GetAsync(Guid sessionId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (sessionId == Guid.Empty)
            {
                throw new ArgumentException("SessionId is empty.", nameof(sessionId));
            }

            var state = await _database.StringGetAsync(_keys.AdminSessionState(sessionId));
            // The hash is read only after the key space accepts the state value; otherwise the
            // session counts as absent and null is returned.
            if (!_keys.IsReadableState(state))
            {
                return null;
            }

            var itemsKey = _keys.AdminSessionItems(sessionId);

            var values = await _database.HashGetAsync(
                itemsKey,
                new RedisValue[]
                {
                    FIELD_LOGIN,
                    FIELD_LAST_SEEN_UTC_TICKS
                });

            if (values.Length != 2)
            {
                return null;
            }

            // Both fields missing means the hash expired or was deleted after the state read, so
            // the session is treated as gone.
            if (!values[0].HasValue && !values[1].HasValue)
            {
                return null;
            }

            var login = (string)values[0];
            // A record is never returned without a usable login, even when the timestamp field
            // exists.
            if (string.IsNullOrWhiteSpace(login))
            {
                return null;
            }

            // A missing or unparsable tick value does not fail the read; LastSeenUtc falls back to
            // the current UTC time instead.
            if (!long.TryParse((string)values[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var utcTicks))
            {
                utcTicks = DateTime.UtcNow.Ticks;
            }

            return new AdminSessionRecord
            {
                SessionId = sessionId,
                Login = login,
                LastSeenUtc = new DateTime(utcTicks, DateTimeKind.Utc)
            };
        }

        public async Task<bool> IsActiveAsync(Guid sessionId, CancellationToken cancellationToken = default)
        {
            if (sessionId == Guid.Empty)
            {
                throw new ArgumentException("SessionId is empty.", nameof(sessionId));
            }

            cancellationToken.ThrowIfCancellationRequested();

            var value = await _database.StringGetAsync(_keys.AdminSessionState(sessionId));
            // A missing key yields a null RedisValue, which never equals "1", so expired and
            // closed sessions both report false.
            return value == (RedisValue)"1";
        }

        public async Task<bool> TouchAsync(Guid sessionId, DateTime utcNow, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (sessionId == Guid.Empty)
            {
                throw new ArgumentException("SessionId is empty.", nameof(sessionId));
            }

            var utcTicks = utcNow.Ticks;
            var utcMs = utcNow.ToUnixTimeMilliseconds();
            var ttlMs = (long)_options.SessionTtl.TotalMilliseconds;
            var touchIntervalMs = (long)_options.ActivityTouchInterval.TotalMilliseconds;

            var stateKey = _keys.AdminSessionState(sessionId);
            var itemsKey = _keys.AdminSessionItems(sessionId);
            var aliveKey = _keys.AdminSessionsAlive();

            // The script returns 0 when the state key no longer holds "1", so callers learn the
            // session has ended. Otherwise it skips all writes while the stored score is newer
            // than now minus the interval. With a 60000 ms interval and score 1,000,000, a touch
            // at 1,030,000 checks 1,000,000 > 970,000 and returns 1 untouched, while a touch at
            // 1,070,000 checks 1,000,000 > 1,010,000, fails, and renews both TTLs, the hash
            // timestamp and the score.
            var result = (long)await _database.ScriptEvaluateAsync(@"
local stateKey = KEYS[1]
local itemsKey = KEYS[2]
local aliveKey = KEYS[3]

local sessionId = ARGV[1]
local lastSeenTicks = ARGV[2]
local aliveScore = ARGV[3]
local ttlMs = tonumber(ARGV[4])
local touchIntervalMs = tonumber(ARGV[5])

if redis.call('GET', stateKey) ~= ARGV[6] then
    return 0
end

local currentScore = redis.call('ZSCORE', aliveKey, sessionId)
if currentScore and tonumber(currentScore) > tonumber(aliveScore) - touchIntervalMs then
    return 1
end

redis.call('HSET', itemsKey, 'LastSeenUtcTicks', lastSeenTicks)
redis.call('PEXPIRE', stateKey, ttlMs)
redis.call('PEXPIRE', itemsKey, ttlMs)
redis.call('ZADD', aliveKey, aliveScore, sessionId)

return 1
",
                new RedisKey[]
                {
                    stateKey,
                    itemsKey,
                    aliveKey
                },
                new RedisValue[]
                {
                    sessionId.ToNString(),
                    utcTicks.ToString(CultureInfo.InvariantCulture),
                    utcMs.ToString(CultureInfo.InvariantCulture),
                    ttlMs.ToString(CultureInfo.InvariantCulture),
                    touchIntervalMs.ToString(CultureInfo.InvariantCulture),
                    "1"
                });

            // True means the session is still alive, whether or not this call actually refreshed
            // it.
            return result == 1;
        }

        public async Task CloseAsync(Guid sessionId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (sessionId == Guid.Empty)
            {
                throw new ArgumentException("SessionId is empty.", nameof(sessionId));
            }

            var stateKey = _keys.AdminSessionState(sessionId);
            var itemsKey = _keys.AdminSessionItems(sessionId);
            var aliveKey = _keys.AdminSessionsAlive();
            var reapingKey = _keys.AdminSessionsReaping();

            // Deleting absent keys and removing absent members are no-ops in Redis, so closing an
            // already closed or expired session succeeds without error.
            await _database.ScriptEvaluateAsync(@"
redis.call('DEL', KEYS[1], KEYS[2])
redis.call('ZREM', KEYS[3], ARGV[1])
redis.call('ZREM', KEYS[4], ARGV[1])
return 1
",
                new RedisKey[]
                {
                    stateKey,
                    itemsKey,
                    aliveKey,
                    reapingKey
                },
                new RedisValue[]
                {
                    sessionId.ToNString()
                });
        }
    }
}
