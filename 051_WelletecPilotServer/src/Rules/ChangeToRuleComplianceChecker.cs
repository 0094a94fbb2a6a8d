using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Rules
{
    /// <summary>
    /// Finds the active rules a changeset satisfies. A rule names a change type and a file
    /// extension; it is satisfied when one change of the changeset does that to a file with that
    /// extension (compared ignoring case; an empty extension stands for any file):
    /// Create - the object had no files before and now has such a file;
    /// Update - the object already had files and now has such a file it did not have;
    /// Delete - the object had such a file and no longer has it.
    /// </summary>
    internal class ChangeToRuleComplianceChecker
    {
        private readonly IDatabase _database;
        private readonly IRulesContainer _rulesContainer;

        public ChangeToRuleComplianceChecker(IDatabase database, IRulesContainer rulesContainer)
        {
            _database = database;
            _rulesContainer = rulesContainer;
        }

        /// <summary>
        /// Returns the ids of the satisfied rules, each once, in the order the container gives
        /// the rules.
        /// </summary>
        public async Task<Guid[]> ObtainRelevantRulesAsync(DChangesetData changesetData)
        {
            if (changesetData?.Changes == null || changesetData.Changes.Count == 0)
                return Array.Empty<Guid>();

            var rules = await _rulesContainer.GetActiveRulesAsync(_database);
            if (rules == null || rules.Length == 0)
                return Array.Empty<Guid>();

            return rules
                .Where(rule => changesetData.Changes.Any(change => IsSatisfied(change, rule)))
                .Select(rule => rule.Id)
                .Distinct()
                .ToArray();
        }

        private static bool IsSatisfied(DChange change, DRule rule)
        {
            var oldFiles = GetFiles(change.Old);
            var newFiles = GetFiles(change.New);

            switch (rule.ChangeType)
            {
                case ChangeType.Create:
                    return oldFiles.Count == 0 && newFiles.Any(f => HasRuleExtension(f, rule));
                case ChangeType.Update:
                    return oldFiles.Count > 0 && newFiles.Any(f => HasRuleExtension(f, rule) && !oldFiles.Contains(f));
                case ChangeType.Delete:
                    return oldFiles.Any(f => HasRuleExtension(f, rule) && !newFiles.Contains(f));
                default:
                    return false;
            }
        }

        private static List<DFile> GetFiles(DObject obj)
        {
            return obj?.ActualFileSnapshot?.Files ?? new List<DFile>();
        }

        private static bool HasRuleExtension(DFile file, DRule rule)
        {
            if (string.IsNullOrEmpty(file.Name))
                return false;

            return string.IsNullOrEmpty(rule.FileExtension)
                   || file.Name.EndsWith(rule.FileExtension, StringComparison.OrdinalIgnoreCase);
        }
    }
}
