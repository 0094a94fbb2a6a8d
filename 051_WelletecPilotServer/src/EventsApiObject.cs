/*
 * Serves one client's event subscriptions against a single database. The constructor resolves the
 * database named in the authentication, builds its database logic and wraps the client's callback
 * in an access-checking callback for the authenticated person. Subscribing stores rules through
 * the database logic and registers the wrapped callback for each rule in the shared callback
 * container. Missed changes are fetched for the rules the container holds for that callback, and
 * disposal unregisters them. Async database calls are waited on synchronously.
 */
namespace Welletec.Pilot.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.DataModifier;
    using Welletec.Pilot.Server.Api.Contracts;
    using Welletec.Pilot.Server.Rules;

    /// <summary>
    /// Сервис уведомлений о событиях.
    /// </summary>
    public class EventsApiObject : IEventsApi, IAsyncDisposable
    {
        /// <summary>
        /// Holds the access-checking wrapper, not the raw client callback; registration, lookup and
        /// disposal all use this same instance.
        /// </summary>
        readonly IEventsCallback _clientCallback;
        readonly IEventCallbackContainer _eventsCallbackContainer;
        readonly IDatabaseLogic _databaseLogic;
        readonly IDatabase _database;

        #region constructors 

        public EventsApiObject(IDatabaseManager databaseManager, IEventsCallback clientCallback, IAuthenticationObject auth, IDatabaseLogicFactory factory, IEventCallbackContainer eventsCallbackContainer)
        {
            _eventsCallbackContainer = eventsCallbackContainer;
            _database = databaseManager.GetDatabase(auth.DatabaseName);
            _databaseLogic = factory.Create(_database);
            // The loader fetches objects by id through the database's caching layer for the access
            // checks.
            var loader = new ObjectLoader(async id => await _database.CachingLayer.GetObjectAsync(id));
            _clientCallback = new AccessCheckingEventsCallback(clientCallback, loader, auth.Person, _database);
        }

        #endregion
        
        #region IEventsApi

        /// <summary>
        /// Unregisters the given rule ids first, then saves the rules and registers the callback
        /// for each one. GetResult blocks the calling thread and rethrows a failure as its original
        /// exception.
        /// </summary>
        public void SubscribeChanges(IEnumerable<DRule> rules)
        {
            var rulesArray = rules as DRule[] ?? rules.ToArray();
            _eventsCallbackContainer.UnregisterCallback(rulesArray.Select(x => x.Id).ToArray(), _database.Name);
            _databaseLogic.CreateRulesAsync(rulesArray).GetAwaiter().GetResult();
            foreach (var rule in rulesArray)
            {
                _eventsCallbackContainer.RegisterCallbackAsync(rule, _clientCallback, _database).GetAwaiter().GetResult();
            }
        }

        public List<Tuple<Guid, DChangesetData[]>> GetMissedChanges()
        {
            // Only the rules the container holds for this session's callback in this database are
            // queried, and each (rule id, changesets) pair becomes a Tuple.
            var preResult = _databaseLogic.GetChangesetsByRulesAsync(_eventsCallbackContainer.GetRules(_clientCallback, _database.Name).ToArray()).GetAwaiter().GetResult();
            var result = new List<Tuple<Guid, DChangesetData[]>>(preResult.Count);
            foreach (var item in preResult)
            {
                result.Add(Tuple.Create(item.ruleId, item.changeset));
            }
            return result;
        }

        /// <summary>
        /// Works like the overload above but passes changesetsLimit on to the database logic.
        /// </summary>
        public List<Tuple<Guid, Welletec.Pilot.DataClasses.DChangesetData[]>> GetMissedChanges(int changesetsLimit)
        {
            var preResult = _databaseLogic.GetChangesetsByRulesAsync(_eventsCallbackContainer.GetRules(_clientCallback, _database.Name).ToArray(), changesetsLimit).GetAwaiter().GetResult();
            var result = new List<Tuple<Guid, DChangesetData[]>>(preResult.Count);
            foreach (var item in preResult)
            {
                result.Add(Tuple.Create(item.ruleId, item.changeset));
            }
            return result;
        }

        public void AcceptChange(Guid changeId, Guid ruleId)
        {
            _databaseLogic.AcceptChangeAsync(changeId, ruleId).GetAwaiter().GetResult();
        }

        #endregion

        /// <summary>
        /// Unregisters every rule the container reports for this callback. The work is synchronous,
        /// so a completed ValueTask is returned.
        /// </summary>
        public ValueTask DisposeAsync()
        {
            _eventsCallbackContainer.UnregisterCallback(_eventsCallbackContainer.GetRules(_clientCallback, _database.Name).ToArray(), _database.Name);
            return default;
        }
    }
}
