/*
 * Removes the rules listed in the core script's BimRuleIds together with their changeset links. It
 * then deletes every changeset_data row that no rules_changeset_data row references any more. When
 * any of those statements deletes a row, the core script's AddScriptAsync runs with this
 * connection's metadata select and update methods; otherwise metadata is left alone.
 */
using Welletec.Pilot.Server.Core.UpdateScripts;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Npgsql;
using script = Welletec.Pilot.Server.Core.UpdateScripts.S20260803_RemoveBimRules;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    public class S20260803_RemoveBimRules : DatabaseUpdateScript
    {
        public override int PragmaToVersion => script.Version;

        private string DeleteRuleChangesetDataSql(int rulesCount)
        {
            // Builds one placeholder per rule, used by both IN lists; for example, a count of 3
            // gives "@x0,@x1,@x2".
            string cond = string.Join(",", Enumerable.Range(0, rulesCount).Select(i => $"@x{i}"));

            // Link rows are deleted first so that the cleanup at the end sees the changeset_data
            // rows they used to reference as unreferenced.
            return $"\r\n            DELETE FROM rules_changeset_data WHERE rule_id IN ({cond});\r\n            DELETE FROM rules WHERE id IN ({cond});\r\n\r\n            DELETE FROM changeset_data AS cd\r\n            WHERE NOT EXISTS (\r\n            SELECT 1 FROM rules_changeset_data AS rcd\r\n            WHERE rcd.changeset_data_id = cd.id);";
        }

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            var ruleIds = script.BimRuleIds;
            string deleteRuleChangesetDataSql = DeleteRuleChangesetDataSql(ruleIds.Count);

            int rowsAffected;

            using (var command = new NpgsqlCommand(deleteRuleChangesetDataSql, connection))
            {
                for (int i = 0; i < ruleIds.Count; i++)
                {
                    var p = new NpgsqlParameter($"@x{i}", DbType.Guid)
                    {
                        Value = ruleIds[i]
                    };
                    command.Parameters.Add(p);
                }

                // Npgsql reports the affected rows summed over all three statements, so a deletion
                // in any of them makes this non-zero.
                rowsAffected = await command.ExecuteNonQueryAsync();
            }

            if (rowsAffected != 0)
            {
                using (var metadataUpdater = new MetadataUpdater(connection))
                using (var metadataSelector = new MetadataSelector(connection))
                {
                    await script.AddScriptAsync(metadataSelector.SelectAsync, metadataUpdater.UpdateAsync);
                }
            }
        }
    }
}
