/*
 * Reads all changeset data records attached to one rule. The query joins changeset_data with the
 * rules_changeset_data link table and keeps only the link rows for the given rule id.
 * ProtoSerializer turns each returned data blob into a DChangesetData. The command is built once
 * with no connection and runs through the connection pool on every call, with the rule id bound
 * just before execution.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server;

public class ChangesetDataByRuleIdSelector : IDisposable
{
    private readonly IConnectionPool _connectionPool;
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramRuleId;
    public ChangesetDataByRuleIdSelector(IConnectionPool connectionPool)
    {
        _connectionPool = connectionPool;
        // The rule filter sits in the ON clause of an inner join, so it keeps the same rows a
        // WHERE filter would. A rule with no links yields an empty list.
        _command = new SQLiteCommand
        {
            CommandText = @"SELECT data 
                                FROM changeset_data 
                                INNER JOIN rules_changeset_data 
                                      ON rules_changeset_data.changeset_data_id = changeset_data.id 
                                         AND rules_changeset_data.rule_id = ?"
        };
        _paramRuleId = new SQLiteParameter { DbType = DbType.Guid };
        _command.Parameters.Add(_paramRuleId);
    }

    public async Task<IReadOnlyList<DChangesetData>> SelectAsync(Guid ruleId)
    {
        return await _connectionPool.ExecuteCommandAsync(_command, async () =>
        {
            _paramRuleId.Value = ruleId;

            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new List<DChangesetData>();
                while (await reader.ReadAsync())
                {
                    // A NULL data column cannot be cast to byte[], so one such row makes the whole
                    // call throw.
                    result.Add(Deserialize((byte[])reader.GetValue(0)));
                }

                return result;
            }
        });

    }

    private DChangesetData Deserialize(byte[] bytes)
    {
        using var stream = new MemoryStream(bytes);
        return ProtoSerializer.Deserialize<DChangesetData>(stream);
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
