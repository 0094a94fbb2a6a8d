/*
 * Caches the active rules per database id as a shared loading task, so concurrent callers for the
 * same database await one read from storage until the entry is invalidated.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Rules
{
    public sealed class CachedRulesContainer : IRulesContainer
    {
        private readonly ConcurrentDictionary<Guid, Task<DRule[]>> _activeRulesTasks
            = new();

        public async Task<DRule[]> GetActiveRulesAsync(IDatabase database)
        {
            // GetOrAdd may run the factory more than once under a race, but only one task is
            // stored, and every caller receives that same task.
            Task<DRule[]> task = _activeRulesTasks.GetOrAdd(database.DatabaseId, _ => LoadRulesAsync(database));
            return await task.ConfigureAwait(false);
        }

        public Task InvalidateActiveRulesAsync(IDatabase database)
        {
            _ = _activeRulesTasks.TryRemove(database.DatabaseId, out _);
            return Task.CompletedTask;
        }

        private static async Task<DRule[]> LoadRulesAsync(IDatabase database)
        {
            var rules = await database.ServerStoragePool.Reader.GetRulesAsync().ConfigureAwait(false);
            return rules?.ToArray() ?? Array.Empty<DRule>();
        }
    }
}
