/*
 * Removes the link row between one rule and one changeset_data id. The statement touches only
 * rules_changeset_data.
 */
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class RuleChangesetDataDeletor : DisposableCommandBase
    {
        /// <summary>
        /// Both conditions must hold, so a pair that is not linked deletes nothing. Other rules
        /// linked to the same changeset keep their rows.
        /// </summary>
        private const string COMMAND = "DELETE FROM rules_changeset_data WHERE rule_id = @ruleId AND changeset_data_id = @dataId";

        private readonly NpgsqlParameter _paramRuleId;
        private readonly NpgsqlParameter _paramChangesetDataId;

        public RuleChangesetDataDeletor(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramRuleId = new NpgsqlParameter() { DbType = System.Data.DbType.Guid, ParameterName = "@ruleId" };
            _paramChangesetDataId = new NpgsqlParameter() { DbType = System.Data.DbType.Guid, ParameterName = "@dataId" };
            _command.Parameters.Add(_paramRuleId);
            _command.Parameters.Add(_paramChangesetDataId);
        }

        public async Task DeleteAsync(Guid ruleId, Guid changesetId)
        {
            _paramRuleId.Value = ruleId;
            // The changesetId argument fills @dataId, which is compared with changeset_data_id.
            _paramChangesetDataId.Value = changesetId;

            await _command.ExecuteNonQueryAsync();
        }
    }
}
