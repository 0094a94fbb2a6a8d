/*
 * Subscribes to the database's Redis manager when constructed. Each rule-added event makes the
 * rules container rebuild the active rules for that database. Dispose ends the subscription.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Rules;

namespace Welletec.Pilot.Server
{
    internal class RedisRulesProcessor : IRedisRulesListener, IDisposable
    {
        private readonly IRulesContainer _rulesCollection;
        private readonly IDatabase _database;
        private readonly IDisposable _subscription;

        public RedisRulesProcessor(IRulesContainer rulesCollection, IDatabase database)
        {
            _rulesCollection = rulesCollection;
            _database = database;
            // The subscription starts inside the constructor, so events can arrive as soon as
            // construction completes.
            _subscription = database.RedisManager.Subscribe(this);
        }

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
