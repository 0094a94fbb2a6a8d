/*
 * Keeps a two-way map between rule ids and event callbacks: one dictionary from each rule id to
 * its callback, and one from each callback to the ids of the rules registered for it. Every public
 * method takes the same lock, so the two dictionaries change together and are read in a consistent
 * state.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Rules;

namespace Welletec.Pilot.Server;

class RulesCallbackCollection : IRulesCallbackCollection
{
    /// <summary>
    /// One callback per rule id; registering the same id again replaces the callback.
    /// </summary>
    private readonly Dictionary<Guid, IEventsCallback> _callbacks;
    /// <summary>
    /// Reverse index; the list can hold the same id more than once if a rule is registered twice
    /// for the same callback.
    /// </summary>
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
            _callbacks[rule.Id] = callback;
            // The first rule for a callback creates its list; later ones append to it.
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

    public IEventsCallback GetCallback(Guid ruleId)
    {
        lock (_lock)
        {
            // An unknown rule id returns null.
            if (_callbacks.TryGetValue(ruleId, out var cb))
                return cb;
            return null;
        }
    }

    /// <summary>
    /// Unknown ids are ignored. Removing a rule drops it from its callback's rule list, and a
    /// callback with no rules left is dropped, so GetRules then returns an empty list for it.
    /// </summary>
    public void UnregisterCallback(Guid[] rules)
    {
        lock (_lock)
        {
            foreach (var rule in rules)
            {
                if (_callbacks.ContainsKey(rule))
                {
                    var cb = _callbacks[rule];
                    _callbacks.Remove(rule);
                    if (_rules.TryGetValue(cb, out var ruleIds))
                    {
                        // RemoveAll drops every copy of the id, so a rule registered twice for the
                        // same callback is cleared in one call.
                        ruleIds.RemoveAll(id => id == rule);
                        if (ruleIds.Count == 0)
                            _rules.Remove(cb);
                    }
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
                // Returns a copy, so callers can enumerate it outside the lock while other threads
                // change the collection.
                return new List<Guid>(rules);
            }
            return new List<Guid>();
        }
    }
}
