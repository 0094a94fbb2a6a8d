/*
 * Single-owner lock on one Redis key. Acquiring sets the key to a random per-instance value, with
 * a TTL, only if the key is absent. Release and extend run Lua scripts that act only while the key
 * still holds that value, so a lock another holder took after expiry is left alone.
 */
using System;
using System.Threading.Tasks;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector.gRPC
{
    public sealed class RedisDistributedLock
    {
        private const string UNLOCK_SCRIPT = @"if redis.call('get', KEYS[1]) == ARGV[1] then
    return redis.call('del', KEYS[1])
else
    return 0
end";

        private const string EXTEND_SCRIPT = @"if redis.call('get', KEYS[1]) == ARGV[1] then
    return redis.call('pexpire', KEYS[1], ARGV[2])
else
    return 0
end";

        private readonly IDatabase _database;
        private readonly string _lockKey;
        private readonly string _lockValue;

        private bool _acquired;

        internal string Value => _lockValue;

        public RedisDistributedLock(IDatabase database, string lockKey)
        {
            if (string.IsNullOrWhiteSpace(lockKey))
                throw new ArgumentNullException(nameof(lockKey));
            
            _database = database ?? throw new ArgumentNullException(nameof(database));
            _lockKey = lockKey;
            _lockValue = Server.Core.gRPC.GuidHelper.ToNString(Guid.NewGuid());
        }

        public async Task<bool> TryAcquireAsync(TimeSpan ttl)
        {
            // False when the key already exists; each call overwrites _acquired with the result.
            _acquired = await _database.StringSetAsync(_lockKey, _lockValue, ttl, When.NotExists);

            return _acquired;
        }

        public async Task ReleaseAsync()
        {
            if (!_acquired)
                return;

            await _database.ScriptEvaluateAsync(UNLOCK_SCRIPT, new RedisKey[] { _lockKey }, new RedisValue[] { _lockValue }, CommandFlags.None);
            // Cleared even when the script deleted nothing because the key had expired or changed
            // owner.
            _acquired = false;
        }

        public async Task<bool> ExtendAsync(TimeSpan ttl)
        {
            if (!_acquired) return false;

            // The TTL is sent in whole milliseconds, and a value too large for long throws
            // OverflowException. The result is true only when PEXPIRE returned 1.
            var result = (long)await _database.ScriptEvaluateAsync(
                EXTEND_SCRIPT,
                new RedisKey[] { _lockKey },
                new RedisValue[] { _lockValue, checked((long)ttl.TotalMilliseconds) },
                CommandFlags.None);

            return result == 1;
        }
    }
}
