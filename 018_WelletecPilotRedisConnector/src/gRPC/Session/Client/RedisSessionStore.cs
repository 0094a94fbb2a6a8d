/*
 * Stores client sessions in Redis and answers lookups, counts and listings over them. Each session
 * uses three keys: a state string that is "1" while active, a hash of session fields, and a
 * sorted-set entry scored by last-seen Unix milliseconds. Lua scripts create, touch, mark for
 * reaping and close sessions, so each of these changes applies all its keys in one atomic step.
 * Listings scan sorted-set buckets 0 to 63, then read state and hash in pipelined batches.
 * InitializeAsync must run before any other call, because it supplies the shared database handle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.gRPC.Events;
using Welletec.Pilot.Server.Core.gRPC.Sessions;
using Welletec.Pilot.Server.Core.gRPC.Sessions.Client;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector.gRPC.Session.Client
{
    public sealed class RedisSessionStore :
        ISessionStore,
        IClientSessionReader,
        IActiveSessionCounter,
        IStartupInitializable
    {
        /// <summary>
        /// Caps how many session ids one pipelined round of state or hash reads covers, so large
        /// listings are split into several round trips.
        /// </summary>
        private const int SESSION_READ_BATCH_SIZE = 256;

        /// <summary>
        /// These names are the hash field names in Redis. The TouchAsync script writes
        /// 'LastSeenUtcTicks' as a literal, so renaming that constant also means changing the
        /// script.
        /// </summary>
        private const string FIELD_LOGIN = "Login";
        private const string FIELD_SESSION_ID = "SessionId";
        private const string FIELD_DATABASE_NAME = "DatabaseName";
        private const string FIELD_SELF_IDENTITY = "SelfIdentity";
        private const string FIELD_IP = "Ip";
        private const string FIELD_POSITION_PATH = "PositionPath";
        private const string FIELD_LAST_SEEN_UTC_TICKS = "LastSeenUtcTicks";

        private readonly IRedisConnectionMultiplexerHolder _connectionMultiplexerHolder;
        private readonly SessionStoreOptions _options;
        private readonly RedisKeySpace _keys;

        /// <summary>
        /// Null until IStartupInitializable.InitializeAsync runs. Every data method uses it without
        /// a check, so calling one earlier throws NullReferenceException.
        /// </summary>
        private IDatabase _database;
        private readonly IRedisEventsManager _redisEventsManager;

        public RedisSessionStore(
            IRedisConnectionMultiplexerHolder connectionMultiplexerHolder,
            SessionStoreOptions options,
            RedisKeySpace keys,
            IRedisEventsManager redisEventsManager)
        {
            _connectionMultiplexerHolder = connectionMultiplexerHolder ?? throw new ArgumentNullException(nameof(connectionMultiplexerHolder));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _keys = keys ?? throw new ArgumentNullException(nameof(keys));
            _redisEventsManager = redisEventsManager ?? throw new ArgumentNullException(nameof(redisEventsManager));

            // The TTL must be positive, because CreateAsync and TouchAsync pass it as a PX/PEXPIRE
            // value in milliseconds.
            if (_options.SessionTtl <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(SessionStoreOptions.SessionTtl));

            // TouchAsync skips the refresh while the last touch is newer than this interval. An
            // interval at or above the TTL could let the keys expire between refreshes, so it must
            // lie strictly between zero and the TTL.
            if (_options.ActivityTouchInterval <= TimeSpan.Zero ||
                _options.ActivityTouchInterval >= _options.SessionTtl)
                throw new ArgumentOutOfRangeException(nameof(SessionStoreOptions.ActivityTouchInterval));
        }

        /// <summary>
        /// Declared as an explicit interface member, so it can only be called through
        /// IStartupInitializable, and it must run before any data method.
        /// </summary>
        Task IStartupInitializable.InitializeAsync()
        {
            _database = _connectionMultiplexerHolder.Multiplexer.GetDatabase();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Creates or overwrites a session, then raises the active-session-changed event with true.
        /// The event fires only after the script succeeds, and a failing script throws before it.
        /// </summary>
        public async Task CreateAsync(
            SessionRecord session,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (session == null)
                throw new ArgumentNullException(nameof(session));

            if (session.SessionId == Guid.Empty)
                throw new ArgumentException("SessionId is empty.", nameof(session));

            var stateKey = _keys.SessionState(session.SessionId);
            var itemsKey = _keys.SessionItems(session.SessionId);
            var aliveKey = _keys.SessionsAlive(session.SessionId);

            // Ticks are kept exactly in the hash, while the sorted-set score uses Unix
            // milliseconds so that CountActiveAsync can compare it against a time bound.
            var lastSeenUtcTicks = session.LastSeenUtc.Ticks;
            var aliveScore = session.LastSeenUtc.ToUnixTimeMilliseconds();

            // KEYS are state, items and alive-set. ARGV[1] is the state value, ARGV[2] the TTL in
            // ms, ARGV[3] the member id, ARGV[4] the score, and from ARGV[5] come field/value
            // pairs, which unpack(ARGV, 5) passes to HMSET. Both state and hash expire after the
            // TTL. The alive-set entry gets no expiry.
            await _database.ScriptEvaluateAsync(@"
redis.call('SET', KEYS[1], ARGV[1], 'PX', ARGV[2])
redis.call('HMSET', KEYS[2], unpack(ARGV, 5))
redis.call('PEXPIRE', KEYS[2], ARGV[2])
redis.call('ZADD', KEYS[3], ARGV[4], ARGV[3])
return 1
",
                keys: new RedisKey[]
                {
                    stateKey,
                    itemsKey,
                    aliveKey
                },
                values: new RedisValue[]
                {
                    "1",
                    checked((long)_options.SessionTtl.TotalMilliseconds),
                    session.SessionId.ToNString(),
                    aliveScore,

                    FIELD_SESSION_ID,
                    session.SessionId.ToNString(),
                    FIELD_LOGIN,
                    session.Login ?? string.Empty,
                    FIELD_DATABASE_NAME,
                    session.DatabaseName ?? string.Empty,
                    FIELD_SELF_IDENTITY,
                    session.SelfIdentity ?? string.Empty,
                    FIELD_IP,
                    session.Ip ?? string.Empty,
                    FIELD_POSITION_PATH,
                    session.PositionPath ?? string.Empty,
                    FIELD_LAST_SEEN_UTC_TICKS,
                    lastSeenUtcTicks.ToString(CultureInfo.InvariantCulture)
                });
            _redisEventsManager.NotifyActiveSessionChanged(session, true);
        }

        /// <summary>
        /// Returns null when IsReadableState rejects the state value. Otherwise it reads the six
        /// fields and builds the record, which is also null when all six hash fields are missing.
        /// </summary>
        public async Task<SessionRecord?> GetAsync(
            Guid sessionId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (sessionId == Guid.Empty)
                throw new ArgumentException("SessionId is empty.", nameof(sessionId));

            var state = await _database.StringGetAsync(_keys.SessionState(sessionId));

            if (!_keys.IsReadableState(state))
                return null;

            var itemsKey = _keys.SessionItems(sessionId);
            var values = await _database.HashGetAsync(itemsKey, CreateSessionFields());

            return CreateSessionRecord(sessionId, values);
        }

        /// <summary>
        /// Unlike GetAsync, only the exact state "1" counts here. A missing key or any other value,
        /// such as a reaping marker, gives false.
        /// </summary>
        public async Task<bool> IsActiveAsync(
            Guid sessionId,
            CancellationToken cancellationToken = default)
        {
            if (sessionId == Guid.Empty)
                throw new ArgumentException("SessionId is empty.", nameof(sessionId));

            cancellationToken.ThrowIfCancellationRequested();

            var state = await _database
                .StringGetAsync(_keys.SessionState(sessionId));

            return state == "1";
        }

        public Task<System.Collections.Generic.IReadOnlyList<SessionRecord>> GetActiveSessionsAsync(
            CancellationToken cancellationToken = default)
        {
            return GetSessionsAsync(activeOnly: true, cancellationToken);
        }

        public async Task<System.Collections.Generic.IReadOnlyList<SessionRecord>> GetActiveSessionsAsync(
            System.Collections.Generic.IReadOnlyCollection<Guid> sessionIds,
            CancellationToken cancellationToken = default)
        {
            if (sessionIds == null)
                throw new ArgumentNullException(nameof(sessionIds));

            cancellationToken.ThrowIfCancellationRequested();

            // Empty ids are dropped and duplicates removed, so each session is read and returned
            // at most once. An input of only empty ids returns an empty list.
            var requestedSessionIds = sessionIds
                .Where(sessionId => sessionId != Guid.Empty)
                .Distinct()
                .ToArray();

            return await GetSessionsAsync(
                requestedSessionIds,
                activeOnly: true,
                cancellationToken);
        }

        /// <summary>
        /// Takes two pipelined round trips per batch. The first reads state keys, and the second
        /// reads hashes only for ids that pass the filter. For example, 600 ids form batches of
        /// 256, 256 and 88.
        /// </summary>
        private async Task<System.Collections.Generic.IReadOnlyList<SessionRecord>> GetSessionsAsync(
            Guid[] sessionIds,
            bool activeOnly,
            CancellationToken cancellationToken)
        {
            if (sessionIds.Length == 0)
                return Array.Empty<SessionRecord>();

            var sessionFields = CreateSessionFields();

            var sessions = new List<SessionRecord>(sessionIds.Length);

            for (var offset = 0; offset < sessionIds.Length; offset += SESSION_READ_BATCH_SIZE)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var sessionIdBatch = sessionIds
                    .Skip(offset)
                    .Take(SESSION_READ_BATCH_SIZE)
                    .ToArray();

                var stateBatch = _database.CreateBatch();

                var stateTasks = sessionIdBatch
                    .Select(sessionId => stateBatch.StringGetAsync(_keys.SessionState(sessionId)))
                    .ToArray();

                stateBatch.Execute();

                var states = await Task.WhenAll(stateTasks);

                cancellationToken.ThrowIfCancellationRequested();

                // The index passed to Where lines each id up with its state, which works because
                // stateTasks was built from sessionIdBatch in the same order. activeOnly requires
                // exactly "1", while other listings accept any state that IsReadableState allows.
                var readableSessionIds = sessionIdBatch
                    .Where((_, index) => activeOnly
                        ? states[index] == "1"
                        : _keys.IsReadableState(states[index]))
                    .ToArray();

                if (readableSessionIds.Length == 0)
                    continue;

                var itemsBatch = _database.CreateBatch();

                var itemsTasks = readableSessionIds
                    .Select(sessionId => itemsBatch.HashGetAsync(
                        _keys.SessionItems(sessionId),
                        sessionFields))
                    .ToArray();

                itemsBatch.Execute();

                var results = await Task.WhenAll(itemsTasks);

                cancellationToken.ThrowIfCancellationRequested();

                // results[i] belongs to readableSessionIds[i] because itemsTasks keeps that order.
                // A hash that vanished between the two reads, for example by expiring, gives a
                // null record and is skipped.
                for (var i = 0; i < results.Length; i++)
                {
                    var session = CreateSessionRecord(readableSessionIds[i], results[i]);

                    if (session != null)
                        sessions.Add(session);
                }
            }

            return sessions;
        }

        public Task<System.Collections.Generic.IReadOnlyList<SessionRecord>> GetAllSessionsAsync(
            CancellationToken cancellationToken = default)
        {
            return GetSessionsAsync(activeOnly: false, cancellationToken);
        }

        /// <summary>
        /// Counts alive-set entries whose score is at or after aliveSinceUtc in milliseconds,
        /// summed over buckets 0 to 63. The state keys are not checked. Reaped sessions have score
        /// 0, so they drop out for any bound after the Unix epoch.
        /// </summary>
        public async Task<int> CountActiveAsync(
            DateTime aliveSinceUtc,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var minScore = aliveSinceUtc.ToUnixTimeMilliseconds();
            var countBatch = _database.CreateBatch();

            var countTasks = Enumerable
                .Range(0, 64)
                .Select(bucket => countBatch.SortedSetLengthAsync(
                    _keys.SessionsAlive(bucket),
                    minScore,
                    double.PositiveInfinity))
                .ToArray();

            countBatch.Execute();

            var counts = await Task.WhenAll(countTasks);

            // checked makes a total above int.MaxValue throw OverflowException instead of wrapping
            // to a negative count.
            return checked((int)counts.Sum());
        }

        /// <summary>
        /// Lists every member of the 64 alive-set buckets, whatever their score, and then filters
        /// by state through the id-based overload. A session is found here only if
        /// SessionsAlive(Guid) names one of these bucket keys.
        /// </summary>
        private async Task<System.Collections.Generic.IReadOnlyList<SessionRecord>> GetSessionsAsync(
            bool activeOnly,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var indexBatch = _database.CreateBatch();

            var indexTasks = Enumerable
                .Range(0, 64)
                .Select(bucket => indexBatch.SortedSetRangeByRankAsync(
                    _keys.SessionsAlive(bucket)))
                .ToArray();

            indexBatch.Execute();

            var indexResults = await Task.WhenAll(indexTasks);

            cancellationToken.ThrowIfCancellationRequested();

            var sessionIds = new List<Guid>();

            foreach (var value in indexResults.SelectMany(values => values))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Members are stored as N-format strings. A value that parses to Guid.Empty is
                // dropped, so the later reads never see the empty id.
                var sessionId = GuidHelper.ParseGuidN(value.ToString());

                if (sessionId != Guid.Empty)
                    sessionIds.Add(sessionId);
            }

            return await GetSessionsAsync(
                sessionIds.ToArray(),
                activeOnly,
                cancellationToken);
        }

        /// <summary>
        /// The order here fixes the indexes CreateSessionRecord reads: 0 Login, 1 DatabaseName, 2
        /// SelfIdentity, 3 Ip, 4 PositionPath, 5 LastSeenUtcTicks. SessionId is written by
        /// CreateAsync but not read back, because the caller already knows it.
        /// </summary>
        private static RedisValue[] CreateSessionFields()
        {
            return new RedisValue[]
            {
                FIELD_LOGIN,
                FIELD_DATABASE_NAME,
                FIELD_SELF_IDENTITY,
                FIELD_IP,
                FIELD_POSITION_PATH,
                FIELD_LAST_SEEN_UTC_TICKS
            };
        }

        private static SessionRecord? CreateSessionRecord(
            Guid sessionId,
            RedisValue[] values)
        {
            // A result with every field missing means the hash is gone, so the session is reported
            // as absent rather than built from nulls.
            if (values.Length != 6 || !values.Any(value => value.HasValue))
                return null;

            if (!long.TryParse(
                (string)values[5],
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out var lastSeenUtcTicks))
            {
                // A missing or unparsable tick value falls back to the current time rather than
                // failing the read.
                lastSeenUtcTicks = DateTime.UtcNow.Ticks;
            }

            var selfIdentity = (string)values[2];

            return new SessionRecord
            {
                SessionId = sessionId,
                Login = values[0],
                DatabaseName = values[1],
                SelfIdentity = string.IsNullOrWhiteSpace(selfIdentity) ? null : selfIdentity,
                Ip = values[3],
                PositionPath = (string)values[4] ?? string.Empty,
                LastSeenUtc = new DateTime(lastSeenUtcTicks, DateTimeKind.Utc)
            };
        }

        /// <summary>
        /// Returns false when the state is not "1". It returns true both when it refreshes and when
        /// it skips the write because the last touch is recent.
        /// </summary>
        public async Task<bool> TouchAsync(
            Guid sessionId,
            DateTime utcNow,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (sessionId == Guid.Empty)
                throw new ArgumentException("SessionId is empty.", nameof(sessionId));

            var lastSeenTicks = utcNow.Ticks;
            var aliveScore = utcNow.ToUnixTimeMilliseconds();
            var ttlMs = (long)_options.SessionTtl.TotalMilliseconds;
            var touchIntervalMs = (long)_options.ActivityTouchInterval.TotalMilliseconds;

            var stateKey = _keys.SessionState(sessionId);
            var itemsKey = _keys.SessionItems(sessionId);
            var aliveKey = _keys.SessionsAlive(sessionId);

            // Example with a 30000 ms interval and a stored score of 1,000,000: a touch at
            // 1,020,000 gives 1,000,000 > 990,000, so it returns 1 without writing. At 1,040,000
            // the check 1,000,000 > 1,010,000 fails, so the script updates the tick field, extends
            // both TTLs and raises the score.
            var touched = (long)await _database.ScriptEvaluateAsync(@"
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
                keys: new RedisKey[]
                {
                    stateKey,
                    itemsKey,
                    aliveKey
                },
                values: new RedisValue[]
                {
                    sessionId.ToNString(),
                    lastSeenTicks.ToString(CultureInfo.InvariantCulture),
                    aliveScore.ToString(CultureInfo.InvariantCulture),
                    ttlMs.ToString(CultureInfo.InvariantCulture),
                    touchIntervalMs.ToString(CultureInfo.InvariantCulture),
                    "1"
                });
            return touched == 1;
        }

        /// <summary>
        /// Only an active session ("1") is changed. Its state becomes a unique "reaping:" value,
        /// and plain SET drops the key's expiry. PERSIST removes the hash expiry, and the alive
        /// score drops to 0, which takes it out of time-bounded counts. The closed event fires only
        /// when the script returns 1.
        /// </summary>
        public async Task MarkForReapingAsync(
            Guid sessionId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (sessionId == Guid.Empty)
                throw new ArgumentException("SessionId is empty.", nameof(sessionId));

            var stateKey = _keys.SessionState(sessionId);
            var itemsKey = _keys.SessionItems(sessionId);
            var aliveKey = _keys.SessionsAlive(sessionId);

            var result = await _database.ScriptEvaluateAsync(@"
local state = redis.call('GET', KEYS[1])
if not state or state ~= ARGV[2] then
    return 0
end

redis.call('SET', KEYS[1], ARGV[3])
redis.call('PERSIST', KEYS[2])
redis.call('ZADD', KEYS[3], 0, ARGV[1])
return 1
",
                keys: new RedisKey[]
                {
                    stateKey,
                    itemsKey,
                    aliveKey,
                },
                values: new RedisValue[]
                {
                    sessionId.ToNString(),
                    "1",
                    "reaping:" + GuidHelper.ToNString(Guid.NewGuid())
                });
            NotifyClosedSession(sessionId, result);
        }

        /// <summary>
        /// Deletes both keys and removes the id from the alive and reaping sets, whatever the state
        /// was. The script returns 1 only if the state was "1", so closing a reaping or missing
        /// session raises no event.
        /// </summary>
        public async Task CloseAsync(
            Guid sessionId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (sessionId == Guid.Empty)
                throw new ArgumentException("SessionId is empty.", nameof(sessionId));

            var stateKey = _keys.SessionState(sessionId);
            var itemsKey = _keys.SessionItems(sessionId);
            var aliveKey = _keys.SessionsAlive(sessionId);
            var reapingKey = _keys.SessionsReaping(sessionId);
            var result = await _database.ScriptEvaluateAsync(@"
local wasActive = redis.call('GET', KEYS[1]) == ARGV[2]
redis.call('DEL', KEYS[1], KEYS[2])
redis.call('ZREM', KEYS[3], ARGV[1])
redis.call('ZREM', KEYS[4], ARGV[1])
return wasActive and 1 or 0
",
                keys: new RedisKey[]
                {
                    stateKey,
                    itemsKey,
                    aliveKey,
                    reapingKey
                },
                values: new RedisValue[]
                {
                    sessionId.ToNString(),
                    "1"
                });
            NotifyClosedSession(sessionId, result);
        }

        /// <summary>
        /// Raises the active-session-changed event with false, using a record that carries only the
        /// id, and only when a script reports a result of 1.
        /// </summary>
        private void NotifyClosedSession(Guid sessionId, RedisResult result)
        {
            if ((long)result != 1)
                return;

            _redisEventsManager.NotifyActiveSessionChanged(new SessionRecord { SessionId = sessionId }, false);
        }
    }
}
