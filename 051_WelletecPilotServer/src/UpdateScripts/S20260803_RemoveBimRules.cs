/*
 * Deletes a fixed list of rule ids taken from the Core script, together with their links and any
 * changeset data left unlinked. It records a metadata script through the Core AddScriptAsync only
 * when the delete changed rows.
 */
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20260803_RemoveBimRules : DatabaseUpdateScript
    {
        public override int PragmaToVersion => Core.UpdateScripts.S20260803_RemoveBimRules.Version;

        private string DeleteRuleChangesetDataSql(int rulesCount)
        {
            var indexRangesQuery = string.Join(",", Enumerable.Range(0, rulesCount).Select(i => $"@x{i}"));

            return $@"
                DELETE FROM rules_changeset_data WHERE rule_id IN ({indexRangesQuery});

                DELETE FROM rules WHERE id IN ({indexRangesQuery});

                DELETE FROM changeset_data
                WHERE NOT EXISTS (
                    SELECT 1
                    FROM rules_changeset_data rcd
                    WHERE rcd.changeset_data_id = changeset_data.id);";
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var rules = Core.UpdateScripts.S20260803_RemoveBimRules.BimRuleIds;
            var script = DeleteRuleChangesetDataSql(rules.Count);
            int updatedRows;
            using (var command = new SQLiteCommand(script, connection))
            {
                int i = 0;
                // Parameter names must match the placeholders built above, index for index.
                while (i < rules.Count)
                {
                    var rule = new SQLiteParameter($"@x{i}", DbType.Guid) { Value = rules[i] };
                    command.Parameters.Add(rule);
                    i++;
                }
                command.CommandTimeout = 300;
                command.CommandType = CommandType.Text;
                updatedRows = await command.ExecuteNonQueryAsync();
            }

            // Zero means nothing was deleted, so the metadata step is skipped.
            if (updatedRows != 0)
            {
                using (var metadataUpdater = new MetadataUpdater(connection))
                using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
                {
                    await Core.UpdateScripts.S20260803_RemoveBimRules.AddScriptAsync(
                        metadataSelector.SelectAsync,
                        metadataUpdater.UpdateAsync
                    );
                }
            }
        }
    }
}
