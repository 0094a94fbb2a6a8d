/*
 * Moves one expired session from a bucket's alive sorted set to its reaping sorted set and records
 * an ownership claim in the session's state key, using Lua scripts so each check-and-update
 * happens atomically. TryAcquireAsync claims a session whose alive score is at or below the
 * cutoff. TryRecoverAsync takes over a claim whose reaping deadline has passed. Both write this
 * instance's own "reaping:" claim value, remove the items key's expiry and set the reaping score
 * to now plus the claim timeout. Because the scripts touch all four keys, those keys must share
 * one cluster slot.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core.gRPC;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector.gRPC.Session
{
    public sealed class RedisSessionExpirationClaim
    {
        /// <summary>
        /// A score at or below ARGV[2] counts as expired: with cutoff 1000, score 900 is claimed
        /// and score 1200 returns 0. A reaping state held by another claimant only moves the
        /// session into reaping, keeping any existing score there, and any other non-active state
        /// is left unchanged. A missing state is claimed like an active one, because held licenses
        /// still need cleanup.
        /// </summary>
        private const string CLAIM_SCRIPT = @"
local score = redis.call('ZSCORE', KEYS[1], ARGV[1])
if not score or tonumber(score) > tonumber(ARGV[2]) then
    return 0
end

local state = redis.call('GET', KEYS[3])
if state and state ~= ARGV[3] then
    if string.sub(state, 1, string.len(ARGV[6])) == ARGV[6] then
        redis.call('ZREM', KEYS[1], ARGV[1])
        if redis.call('ZSCORE', KEYS[2], ARGV[1]) == false then
            redis.call('ZADD', KEYS[2], ARGV[5], ARGV[1])
        end
    end
    return 0
end

-- Cleanup is required even if the session data has expired: licenses may still be held.
-- Preserve any remaining data until cleanup succeeds.
redis.call('SET', KEYS[3], ARGV[4])
redis.call('PERSIST', KEYS[4])
redis.call('ZREM', KEYS[1], ARGV[1])
redis.call('ZADD', KEYS[2], ARGV[5], ARGV[1])
return 1
";
        /// <summary>
        /// Only a reaping entry whose deadline score is at or below now can be taken over. If the
        /// state is back to "1", or is set but not a reaping value, the entry is dropped. A missing
        /// state or any reaping claim is overwritten with this claim and given a fresh deadline.
        /// </summary>
        private const string RECOVER_SCRIPT = @"
local score = redis.call('ZSCORE', KEYS[2], ARGV[1])
if not score or tonumber(score) > tonumber(ARGV[2]) then
    return 0
end

local state = redis.call('GET', KEYS[3])
if state == ARGV[4] then
    redis.call('ZREM', KEYS[2], ARGV[1])
    return 0
end

if state and string.sub(state, 1, string.len(ARGV[3])) ~= ARGV[3] then
    redis.call('ZREM', KEYS[2], ARGV[1])
    return 0
end

-- Missing session data does not mean resource cleanup succeeded.
-- Renew ownership without restoring the session TTL.
redis.call('SET', KEYS[3], ARGV[5])
redis.call('PERSIST', KEYS[4])
redis.call('ZADD', KEYS[2], ARGV[6], ARGV[1])
return 1
";

        private readonly IDatabase _database;
        private readonly RedisKey _aliveKey;
        private readonly RedisKey _reapingKey;
        private readonly RedisKey _stateKey;
        private readonly RedisKey _itemsKey;
        private readonly RedisValue _sessionId;
        private readonly RedisValue _claimValue;
        private readonly long _cutoffMs;
        private readonly TimeSpan _claimTimeout;

        public RedisSessionExpirationClaim(
            IDatabase database,
            RedisKey aliveKey,
            RedisKey reapingKey,
            RedisKey stateKey,
            RedisKey itemsKey,
            RedisValue sessionId,
            long cutoffMs,
            TimeSpan claimTimeout)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
            if (claimTimeout <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(claimTimeout));
            }

            _aliveKey = aliveKey;
            _reapingKey = reapingKey;
            _stateKey = stateKey;
            _itemsKey = itemsKey;
            _sessionId = sessionId;
            _cutoffMs = cutoffMs;
            _claimTimeout = claimTimeout;
            // The claim value is unique per instance, so the state shows which claimant owns
            // cleanup. It starts with the reaping prefix, so IsReadableState still accepts the
            // session.
            _claimValue = (RedisValue)("reaping:" + Guid.NewGuid().ToNString());
        }

        public async Task<bool> TryAcquireAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var result = await _database.ScriptEvaluateAsync(
                CLAIM_SCRIPT,
                new[] { _aliveKey, _reapingKey, _stateKey, _itemsKey },
                new[]
                {
                    _sessionId,
                    (RedisValue)_cutoffMs,
                    (RedisValue)RedisKeySpace.ACTIVE_SESSION_STATE,
                    _claimValue,
                    (RedisValue)GetClaimDeadlineMs(),
                    (RedisValue)RedisKeySpace.REAPING_SESSION_STATE_PREFIX
                });

            // Both scripts return only 1 or 0, and 1 means this instance now holds the claim.
            return (long)result == 1;
        }

        /// <summary>
        /// utcNowMs is compared with the reaping score, which is the claim deadline set by an
        /// earlier claim or recovery.
        /// </summary>
        public async Task<bool> TryRecoverAsync(long utcNowMs, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var result = await _database.ScriptEvaluateAsync(
                RECOVER_SCRIPT,
                new[] { _aliveKey, _reapingKey, _stateKey, _itemsKey },
                new[]
                {
                    _sessionId,
                    (RedisValue)utcNowMs,
                    (RedisValue)RedisKeySpace.REAPING_SESSION_STATE_PREFIX,
                    (RedisValue)RedisKeySpace.ACTIVE_SESSION_STATE,
                    _claimValue,
                    (RedisValue)GetClaimDeadlineMs()
                });

            return (long)result == 1;
        }

        private long GetClaimDeadlineMs()
        {
            // With a 30 s timeout the deadline is now plus 30000 ms. It is recomputed on every
            // call, so a recovery pushes the deadline forward from the recovery time.
            return new DateTimeOffset(DateTime.UtcNow.Add(_claimTimeout))
                .ToUnixTimeMilliseconds();
        }
    }
}
