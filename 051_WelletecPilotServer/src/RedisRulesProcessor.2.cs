/*
 * Listens on the database's Redis manager for added rules and invalidates that database's active
 * rules when one arrives; the subscription starts in the constructor and ends on Dispose.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Rules;

namespace Welletec.Pilot.Server
{
    class RedisRulesProcessor : IRedisRulesListener, IDisposable
    {
        private readonly IRulesContainer _rulesCollection;
        private readonly IDatabase _database;
        private readonly IDisposable? _subscription;

        public RedisRulesProcessor(IRulesContainer rulesCollection, IDatabase database)
        {
            _rulesCollection = rulesCollection;
            _database = database;
            _subscription = database.RedisManager.Subscribe(this);
        }

        /// <summary>
        /// The rule itself is not read; any addition invalidates the whole active rule set for this
        /// database.
        /// </summary>
        public async Task OnRuleAddedAsync(DRule rule)
        {
            await _rulesCollection.InvalidateActiveRulesAsync(_database);
        }

        public void Dispose()
        {
            _subscription?.Dispose();
        }
    }
}
