/*
 * Maps rules to event callbacks per database: register a callback for a rule, look one up by rule
 * id, unregister rules in bulk, or list a callback's rules. Registration takes an IDatabase, while
 * the other calls take a database string.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Rules
{
    public interface IEventCallbackContainer
    {
        Task RegisterCallbackAsync(DRule rule, IEventsCallback callback, IDatabase database);

        IEventsCallback GetCallback(Guid ruleId, string databaseId);

        void UnregisterCallback(Guid[] rules, string database);

        IEnumerable<Guid> GetRules(IEventsCallback callback, string databaseId);
    }
}
