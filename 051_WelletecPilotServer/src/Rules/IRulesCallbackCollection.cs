/*
 * Has the same four operations as IEventCallbackContainer but with no database argument, and
 * registration here is synchronous rather than task-returning.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Server.Rules
{
    public interface IRulesCallbackCollection
    {
        void RegisterCallback(DRule rule, IEventsCallback callback);

        IEventsCallback GetCallback(Guid ruleId);

        void UnregisterCallback(Guid[] rules);

        IEnumerable<Guid> GetRules(IEventsCallback callback);
    }
}
