/*
 * Finds the rules that a changeset is relevant to and records a changeset-rule link in storage for
 * each one, returning those rule ids.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Rules
{
    internal class ChangeRuleProcessor : IChangeRuleProcessor
    {
        private readonly IDatabase _database;
        private readonly ChangeToRuleComplianceChecker _complianceChecker;

        public ChangeRuleProcessor(IDatabase database, IRulesContainer rulesCollection)
        {
            _database = database;
            _complianceChecker = new ChangeToRuleComplianceChecker(database, rulesCollection);
        }

        public async Task<IEnumerable<Guid>> ProcessAsync(DChangesetData changesetData)
        {
            Guid[] rules = await _complianceChecker.ObtainRelevantRulesAsync(changesetData);
            foreach (Guid rule in rules)
            {
                // Each link is written in its own writer call, one after another; if a write
                // throws, the earlier links stay and the rest are skipped.
                await _database.ServerStoragePool.UseWriterAsync((writer) => writer.AddChangesetRuleAsync(rule, changesetData));
            }

            return rules;
        }
    }
}
