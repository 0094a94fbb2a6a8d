/*
 * Keeps rules in memory, keyed by id, for listing and lookup.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.RabbitMqConnector.ConnectionProvider.Rules
{
    public class RulesManager : IRulesManager
    {
        private readonly Dictionary<Guid, DRule> _rules = new Dictionary<Guid, DRule>();
        
        /// <summary>
        /// Returns the dictionary's live value view, so rules created later appear in it.
        /// </summary>
        public IEnumerable<DRule> GetRules() => _rules.Values;

        public DRule CreateRule(Guid ruleId,ChangeType changeType, string fileExtension)
        {
            var rule = new DRule()
            {
                ChangeType = changeType,
                FileExtension = fileExtension,
                Id = ruleId
            };

            // Indexer assignment replaces any rule already stored under the same id rather than
            // throwing.
            _rules[rule.Id] = rule;
            return rule;
        }

        public DRule GetRule(Guid ruleId)
        {
            // TryGetValue leaves rule null for an unknown id, so callers get null instead of an
            // exception.
            _rules.TryGetValue(ruleId, out var rule);
            return rule;
        }
    }
}
