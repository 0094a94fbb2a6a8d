/*
 * Answers whether any rules_changeset_data row still points at a given changeset_data id.
 */
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class RuleChangesetChecker : DisposableCommandBase
    {
        /// <summary>
        /// SELECT 1 with LIMIT 1 returns at most one row, so the query only tests for existence and
        /// counts nothing.
        /// </summary>
        private const string COMMAND = "select 1 from rules_changeset_data WHERE changeset_data_id = @id limit 1";
        private readonly NpgsqlParameter _paramChangesetDataId;

        public RuleChangesetChecker(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramChangesetDataId = new NpgsqlParameter() { DbType = System.Data.DbType.Guid, ParameterName = "@id" };
            _command.Parameters.Add(_paramChangesetDataId);
        }

        public async Task<bool> CheckAsync(Guid changesetDataId)
        {
            _paramChangesetDataId.Value = changesetDataId;
            using var reader = await _command.ExecuteReaderAsync();

            // One readable row means true, and an empty result gives false. The using declaration
            // disposes the reader on both paths.
            if (await reader.ReadAsync())
            {
                return true;
            }

            return false;
        }
    }
}
