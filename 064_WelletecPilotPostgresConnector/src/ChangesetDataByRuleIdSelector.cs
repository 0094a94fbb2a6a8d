/*
 * Reads every changeset_data row linked to a given rule through the rules_changeset_data join
 * table, and turns each stored data blob into a DChangesetData. The constructor binds one Guid
 * parameter to the inherited command. Each SelectAsync call overwrites that parameter's value,
 * runs the query and deserializes the rows one by one through the private helper.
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
    public class ChangesetDataByRuleIdSelector : DisposableCommandBase
    {
        /// <summary>
        /// The rule filter sits in the ON clause of an inner join, which keeps exactly the rows a
        /// WHERE filter on rule_id would keep.
        /// </summary>
        private const string COMMAND = "SELECT data FROM changeset_data INNER JOIN rules_changeset_data ON rules_changeset_data.changeset_data_id = changeset_data.id AND rules_changeset_data.rule_id = @id";

        private readonly NpgsqlParameter _paramRuleId;

        public ChangesetDataByRuleIdSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramRuleId = new NpgsqlParameter() { DbType = System.Data.DbType.Guid, ParameterName = "@id"};
            _command.Parameters.Add(_paramRuleId);
        }

        public async Task<IReadOnlyList<DChangesetData>> SelectAsync(Guid ruleId)
        {
            _paramRuleId.Value = ruleId;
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
