/*
 * Serves one client's event subscriptions against one database, chosen by the authenticated
 * session's database name. The client callback is wrapped in AccessCheckingEventsCallback with the
 * session's person and an object loader over the database cache. That wrapper is what the shared
 * callback container stores, so rules are looked up and removed per wrapper and database name.
 * Rules and changesets go through the database logic, whose async calls are waited on
 * synchronously. Disposing removes the rules still registered for this wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Rules;

namespace Welletec.Pilot.Server
{
    public class EventsApiObject : IEventsApi, IAsyncDisposable
    {
        private readonly IEventsCallback _clientCallback;
        private readonly IEventCallbackContainer _eventsCallbackContainer;
        private readonly IDatabaseLogic _databaseLogic;
        private readonly IDatabase _database;

        public EventsApiObject(IDatabaseManager databaseManager, IEventsCallback clientCallback, IAuthenticationObject auth, IDatabaseLogicFactory factory, IEventCallbackContainer eventsCallbackContainer)
        {
            _eventsCallbackContainer = eventsCallbackContainer;
            _database = databaseManager.GetDatabase(auth.DatabaseName);
            _databaseLogic = factory.Create(_database);
            var objectLoader = new ObjectLoader(async id => await _database.CachingLayer.GetObjectAsync(id));
            _clientCallback = new AccessCheckingEventsCallback(clientCallback, objectLoader, auth.Person, _database);
        }

        /// <summary>
        /// Removes any existing callbacks for these rule ids first, then saves the rules, and only
        /// then registers them for this client, so a rule subscribed again is registered afresh.
        /// </summary>
        public void SubscribeChanges(IEnumerable<DRule> rules)
        {
            // Materialises the sequence once, since it is enumerated several times below.
            var rulesToSubscribe = rules as DRule[] ?? rules.ToArray();

            _eventsCallbackContainer.UnregisterCallback(rulesToSubscribe.Select(x => x.Id).ToArray(), _database.Name);

            _databaseLogic.CreateRulesAsync(rulesToSubscribe).GetAwaiter().GetResult();

            foreach (var rule in rulesToSubscribe)
            {
                _eventsCallbackContainer.RegisterCallbackAsync(rule, _clientCallback, _database).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Fetches changesets for all rules currently registered for this client and copies each
        /// pair into a new Tuple for the result list.
        /// </summary>
        public List<Tuple<Guid, DChangesetData[]>> GetMissedChanges()
        {
            var tuple = _databaseLogic.GetChangesetsByRulesAsync(_eventsCallbackContainer.GetRules(_clientCallback, _database.Name).ToArray()).GetAwaiter().GetResult();
            var result = new List<Tuple<Guid, DChangesetData[]>>(tuple.Count);
            foreach (var item in tuple)
            {
                result.Add(Tuple.Create(item.Item1, item.Item2));
            }
            return result;
        }

        /// <summary>
        /// Same as the overload above, but passes changesetsLimit on to the database logic.
        /// </summary>
        public List<Tuple<Guid, DChangesetData[]>> GetMissedChanges(int changesetsLimit)
        {
            var tuple = _databaseLogic.GetChangesetsByRulesAsync(_eventsCallbackContainer.GetRules(_clientCallback, _database.Name).ToArray(), changesetsLimit).GetAwaiter().GetResult();
            var result = new List<Tuple<Guid, DChangesetData[]>>(tuple.Count);
            foreach (var item in tuple)
            {
                result.Add(Tuple.Create(item.Item1, item.Item2));
            }
            return result;
        }

        public void AcceptChange(Guid changeId, Guid ruleId)
        {
            _databaseLogic.AcceptChangeAsync(changeId, ruleId).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Unregistering happens synchronously, so a completed ValueTask is returned.
        /// </summary>
        public ValueTask DisposeAsync()
        {
            _eventsCallbackContainer.UnregisterCallback(_eventsCallbackContainer.GetRules(_clientCallback, _database.Name).ToArray(), _database.Name);
            return default;
        }
    }
}
