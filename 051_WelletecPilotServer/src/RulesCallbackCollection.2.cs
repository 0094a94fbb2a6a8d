using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Rules;
using JetBrains.Annotations;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Two-way map between rule ids and the callbacks that subscribed to them. A rule id maps to at
    /// most one callback, and a callback maps to all of its rule ids. Every member takes _lock.
    /// </summary>
    internal class RulesCallbackCollection : IRulesCallbackCollection
    {
        private readonly Dictionary<Guid, IEventsCallback> _callbacks;
        private readonly Dictionary<IEventsCallback, List<Guid>> _rules;
        private readonly object _lock;

        internal RulesCallbackCollection()
        {
            _callbacks = new Dictionary<Guid, IEventsCallback>();
            _rules = new Dictionary<IEventsCallback, List<Guid>>();
            _lock = new object();
        }


        public void RegisterCallback(DRule rule, IEventsCallback callback)
        {
            lock (_lock)
            {
                // Registering an existing rule id for a different callback moves the rule, but the
                // id stays in the old callback's list. Registering the same pair twice adds the id
                // to the list again.
                _callbacks[rule.Id] = callback;
                if (_rules.TryGetValue(callback, out var ruleIds))
                {
                    ruleIds.Add(rule.Id);
                }
                else
                {
                    _rules.Add(callback, new List<Guid> { rule.Id });
                }
            }
        }

        [CanBeNull]
        public IEventsCallback GetCallback(Guid ruleId)
        {
            lock (_lock)
            {
                if (_callbacks.TryGetValue(ruleId, out var callback))
                {
                    return callback;
                }

                return null;
            }
        }

        /// <summary>
        /// Removing any one rule drops the callback's whole list from _rules, while its other rule
        /// ids stay in _callbacks. Unknown ids are skipped.
        /// </summary>
        public void UnregisterCallback(Guid[] rules)
        {
            lock (_lock)
            {
                foreach (var rule in rules)
                {
                    if (_callbacks.ContainsKey(rule))
                    {
                        var callback = _callbacks[rule];
                        _callbacks.Remove(rule);
                        _rules.Remove(callback);
                    }
                }
            }
        }

        public IEnumerable<Guid> GetRules(IEventsCallback callback)
        {
            lock (_lock)
            {
                if (_rules.TryGetValue(callback, out var rules))
                {
                    // Returns the live list, not a copy, so a caller enumerating it outside the
                    // lock can see later registrations.
                    return rules;
                }

                return new List<Guid>();
            }
        }
    }
}
