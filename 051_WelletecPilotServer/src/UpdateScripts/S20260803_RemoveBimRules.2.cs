/*
 * Deletes a fixed list of rule ids taken from the core script, first from the rules_changeset_data
 * link table, then from rules. After that it sweeps away changeset_data rows that no link row
 * points to any more. All three statements run as one parameterized batch. Only when the batch
 * reports changed rows does the core script's AddScriptAsync run, with a metadata selector and
 * updater built on the same connection.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core.UpdateScripts;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;
using CoreRemoveBimRules = Welletec.Pilot.Server.Core.UpdateScripts.S20260803_RemoveBimRules;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Удаляем правила Bim и changeset, которые на них больше не ссылаются.
    /// </summary>
    internal class S20260803_RemoveBimRules : DatabaseUpdateScript
    {
        public override int PragmaToVersion => CoreRemoveBimRules.Version;

        private string DeleteRuleChangesetDataSql(int rulesCount)
        {
            var parameters = string.Join(",", Enumerable.Range(0, rulesCount).Select(i => $"@x{i}"));
            return $@"
                DELETE FROM rules_changeset_data WHERE rule_id IN ({parameters});

                DELETE FROM rules WHERE id IN ({parameters});

                DELETE FROM changeset_data
                WHERE NOT EXISTS (
                    SELECT 1
                    FROM rules_changeset_data rcd
                    WHERE rcd.changeset_data_id = changeset_data.id);";
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var bimRulesIds = CoreRemoveBimRules.BimRuleIds;

            var sql = DeleteRuleChangesetDataSql(bimRulesIds.Count);
            int affectRows;
            using (var command = new SQLiteCommand(sql, connection))
            {
                for (var i = 0; i < bimRulesIds.Count; i++)
                {
                    // Parameter names must follow the same @x{i} scheme as the placeholders built
                    // above, one per id in list order.
                    var param = new SQLiteParameter($"@x{i}", DbType.Guid) { Value = bimRulesIds[i] };
                    command.Parameters.Add(param);
                }

                command.CommandTimeout = 300;
                command.CommandType = CommandType.Text;
                affectRows = await command.ExecuteNonQueryAsync();
            }

            // Zero affected rows means none of the ids were present, so the metadata step is
            // skipped entirely.
            if (affectRows != 0)
            {
                using var metadataUpdater = new MetadataUpdater(connection);
                using var metadataSelector = new MetadataSelector(connection.AsConnectionPool());
                await CoreRemoveBimRules.AddScriptAsync(metadataSelector.SelectAsync, metadataUpdater.UpdateAsync);
            }
        }
    }
}
