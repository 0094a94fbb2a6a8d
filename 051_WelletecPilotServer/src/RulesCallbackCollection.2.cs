/*
 * Maps each rule id to the events callback that handles it, and each callback back to its list of
 * rule ids, keeping both dictionaries consistent under one lock. RegisterCallback writes both
 * sides, GetCallback and GetRules each read one side, and UnregisterCallback removes ids from
 * both.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Rules;
using JetBrains.Annotations;

namespace Welletec.Pilot.Server
{
    internal class RulesCallbackCollection : IRulesCallbackCollection
    {
        /// <summary>
        /// One callback per rule id; registering an id again replaces its callback.
        /// </summary>
        private readonly Dictionary<Guid, IEventsCallback> _callbacks;
        /// <summary>
        /// Reverse index keyed by the callback itself, so lookups use the default equality of
        /// IEventsCallback.
        /// </summary>
        private readonly Dictionary<IEventsCallback, List<Guid>> _rules;
        private readonly object _lock;

        internal RulesCallbackCollection()
        {
            _callbacks = new Dictionary<Guid, IEventsCallback>();
            _rules = new Dictionary<IEventsCallback, List<Guid>>();
            _lock = new object();
        }


        /// <summary>
        /// Registering the same rule twice for the same callback puts its id in the list twice.
        /// UnregisterCallback's RemoveAll drops every copy.
        /// </summary>
        public void RegisterCallback(DRule rule, IEventsCallback callback)
        {
            lock (_lock)
            {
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

        /// <summary>
        /// Returns null for an unknown id rather than throwing.
        /// </summary>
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
        /// Removing a rule drops its id from the callback's list in _rules, and drops the list once
        /// it is empty. Unknown ids are skipped.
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
                        if (_rules.TryGetValue(callback, out var ruleIds))
                        {
                            ruleIds.RemoveAll(id => id == rule);
                            if (ruleIds.Count == 0)
                            {
                                _rules.Remove(callback);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An unknown callback yields an empty list, never null.
        /// </summary>
        public IEnumerable<Guid> GetRules(IEventsCallback callback)
        {
            lock (_lock)
            {
                if (_rules.TryGetValue(callback, out var rules))
                {
                    // Returns a copy, so a caller can enumerate it outside the lock.
                    return new List<Guid>(rules);
                }

                return new List<Guid>();
            }
        }
    }
}
