/*
 * Caches each database's active rules as one shared loading task keyed by database id, so
 * concurrent callers await the same load. Invalidation removes the entry, and the next request
 * starts a fresh load.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Rules
{
    public sealed class CachedRulesContainer : IRulesContainer
    {
        private readonly ConcurrentDictionary<Guid, Task<DRule[]>> _activeRulesTasks = new ConcurrentDictionary<Guid, Task<DRule[]>>();

        public async Task<DRule[]> GetActiveRulesAsync(IDatabase database)
        {
            // A faulted load stays cached, so later calls rethrow its exception until the entry is
            // invalidated.
            return await _activeRulesTasks.GetOrAdd(database.DatabaseId, _ => LoadRulesAsync(database))
                .ConfigureAwait(false);
        }

        public Task InvalidateActiveRulesAsync(IDatabase database)
        {
            _activeRulesTasks.TryRemove(database.DatabaseId, out _);
            return Task.CompletedTask;
        }

        private static async Task<DRule[]> LoadRulesAsync(IDatabase database)
        {
            var rules = await database.ServerStoragePool.Reader.GetRulesAsync().ConfigureAwait(false);
            // A null result from the reader becomes an empty array.
            return rules?.ToArray() ?? Array.Empty<DRule>();
        }
    }
}
