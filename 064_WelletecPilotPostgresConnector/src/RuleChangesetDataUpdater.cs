/*
 * Links a rule to a changeset_data id by inserting a row into rules_changeset_data. Both Guid
 * parameters are created once and refilled on each call.
 */
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class RuleChangesetDataUpdater : DisposableCommandBase
    {
        /// <summary>
        /// ON CONFLICT on (rule_id, changeset_data_id) needs a unique constraint or index on
        /// exactly those columns. When the pair already exists, the update writes back the same
        /// changeset_data_id, so a repeated call raises no error and leaves a single row.
        /// </summary>
        private const string COMMAND = "INSERT INTO rules_changeset_data (rule_id, changeset_data_id) VALUES (@ruleId, @changesetDataId) ON CONFLICT (rule_id, changeset_data_id) DO UPDATE SET changeset_data_id = excluded.changeset_data_id";
        private readonly NpgsqlParameter _paramRuleId;
        private readonly NpgsqlParameter _paramChangesetId;

        public RuleChangesetDataUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramRuleId = new NpgsqlParameter() { DbType = System.Data.DbType.Guid, ParameterName = "@ruleId" };
            _paramChangesetId = new NpgsqlParameter() { DbType = System.Data.DbType.Guid, ParameterName = "@changesetDataId" };
            _command.Parameters.Add(_paramRuleId);
            _command.Parameters.Add(_paramChangesetId);
        }

        public async Task UpdateAsync(Guid ruleId, Guid changesetId)
        {
            _paramRuleId.Value = ruleId;
            _paramChangesetId.Value = changesetId;

            await _command.ExecuteNonQueryAsync();
        }
    }
}
