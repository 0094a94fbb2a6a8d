/*
 * Finds the rules a changeset satisfies, stores one changeset-rule link per rule, and returns
 * those rules. Each link is written in its own UseWriterAsync call, in enumeration order, and
 * awaited before the next starts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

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

        public async Task<IEnumerable<System.Guid>> ProcessAsync(DChangesetData changesetData)
        {
            var rules = await _complianceChecker.ObtainRelevantRulesAsync(changesetData);
            // A failing write stops the loop, and links already written are not undone here.
            foreach (var rule in rules)
            {
                await _database.ServerStoragePool.UseWriterAsync(async writer =>
                {
                    await writer.AddChangesetRuleAsync(rule, changesetData);
                });
            }
            
            // The same sequence is returned to the caller, so no rules means nothing is written.
            return rules;
        }
    }
}
