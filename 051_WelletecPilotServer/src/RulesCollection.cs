using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Rules;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Keeps the active rules of each database (loaded from its storage and cached until
    /// invalidated) and the callback registered for each rule of each database. Database names are
    /// compared ignoring case; all callback maps are guarded by one lock.
    /// </summary>
    public class RulesCollection : IRulesCollection
    {
        private readonly IRulesContainer _activeRules = new CachedRulesContainer();
        private readonly Dictionary<string, Dictionary<Guid, IEventsCallback>> _callbacks
            = new Dictionary<string, Dictionary<Guid, IEventsCallback>>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new object();

        public Task<DRule[]> GetActiveRulesAsync(IDatabase database)
        {
            return _activeRules.GetActiveRulesAsync(database);
        }

        public Task InvalidateActiveRulesAsync(IDatabase database)
        {
            return _activeRules.InvalidateActiveRulesAsync(database);
        }

        /// <summary>
        /// Registering a rule id again replaces its callback. The rule was just stored by the caller,
        /// so the cached active rules of the database are dropped and read again on next use.
        /// </summary>
        public async Task RegisterCallbackAsync(DRule rule, IEventsCallback callback, IDatabase database)
        {
            lock (_lock)
            {
                if (!_callbacks.TryGetValue(database.Name, out var byRule))
                {
                    byRule = new Dictionary<Guid, IEventsCallback>();
                    _callbacks.Add(database.Name, byRule);
                }
                byRule[rule.Id] = callback;
            }
            await _activeRules.InvalidateActiveRulesAsync(database).ConfigureAwait(false);
        }

        /// <summary>
        /// Null when no callback is registered for the rule in that database.
        /// </summary>
        public IEventsCallback GetCallback(Guid ruleId, string databaseId)
        {
            lock (_lock)
            {
                if (_callbacks.TryGetValue(databaseId, out var byRule) && byRule.TryGetValue(ruleId, out var callback))
                    return callback;
                return null;
            }
        }

        /// <summary>
        /// Unknown ids are ignored.
        /// </summary>
        public void UnregisterCallback(Guid[] rules, string database)
        {
            lock (_lock)
            {
                if (!_callbacks.TryGetValue(database, out var byRule))
                    return;
                foreach (var rule in rules)
                    byRule.Remove(rule);
                if (byRule.Count == 0)
                    _callbacks.Remove(database);
            }
        }

        /// <summary>
        /// The ids of the rules the callback holds in that database; empty for an unknown callback.
        /// </summary>
        public IEnumerable<Guid> GetRules(IEventsCallback callback, string databaseId)
        {
            lock (_lock)
            {
                if (!_callbacks.TryGetValue(databaseId, out var byRule))
                    return new List<Guid>();
                return byRule.Where(x => ReferenceEquals(x.Value, callback)).Select(x => x.Key).ToList();
            }
        }
    }
}
