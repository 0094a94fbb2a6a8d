/*
 * Contract for tying event callbacks to rules: register one per rule, look one up by rule id,
 * unregister a batch of ids, and list a callback's rules.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server.Rules
{
    public interface IRulesCalbackCollection
    {
        void RegisterCallback(DRule rule, IEventsCallback callback);

        IEventsCallback GetCallback(Guid ruleId);

        void UnregisterCallback(Guid[] rules);

        IEnumerable<Guid> GetRules(IEventsCallback callback);
    }
}
