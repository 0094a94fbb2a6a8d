/*
 * Reads the data blobs of changeset_data rows linked to one rule, capped at a count the caller
 * gives, and turns each blob into a DChangesetData. Both named parameters are created once in the
 * constructor and overwritten on each SelectAsync call, so one instance serves repeated calls on
 * its connection.
 */
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class ChangesetDataByRuleIdWithLimitSelector : DisposableCommandBase
    {
        /// <summary>
        /// There is no ORDER BY, so when more rows match than the limit allows, the query does not
        /// fix which of them come back.
        /// </summary>
        private const string COMMAND = "SELECT data FROM changeset_data INNER JOIN rules_changeset_data ON rules_changeset_data.changeset_data_id = changeset_data.id WHERE rules_changeset_data.rule_id = @id LIMIT @limit";

        private readonly NpgsqlParameter _paramRuleId;
        private readonly NpgsqlParameter _paramLimitId;

        public ChangesetDataByRuleIdWithLimitSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramRuleId = new NpgsqlParameter() { DbType = System.Data.DbType.Guid, ParameterName = "@id"};
            _paramLimitId = new NpgsqlParameter() { DbType = System.Data.DbType.Int32, ParameterName = "@limit" };
            _command.Parameters.Add(_paramRuleId);
            _command.Parameters.Add(_paramLimitId);
        }

        public async Task<List<DChangesetData>> SelectAsync(Guid ruleId, int changesetsLimit)
        {
            _paramRuleId.Value = ruleId;
            // A limit of 0 yields an empty list, and PostgreSQL rejects a negative LIMIT with an
            // error.
            _paramLimitId.Value = changesetsLimit;
            using var reader = await _command.ExecuteReaderAsync();
            var list = new List<DChangesetData>();
            while (await reader.ReadAsync())
            {
                list.Add(Deserialize((byte[])reader.GetValue(0)));
            }
            return list;
        }

        private DChangesetData Deserialize(byte[] bytes)
        {
            using var stream = new MemoryStream(bytes);
            return ProtoSerializer.Deserialize<DChangesetData>(stream);
        }
    }
}
