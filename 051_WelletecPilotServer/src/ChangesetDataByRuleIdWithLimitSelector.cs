/*
 * Loads and deserializes the changeset payloads linked to one rule, capped at a count the caller
 * gives. The SQL joins changeset_data to the rules_changeset_data link table, so only changesets
 * that have a link row for the rule come back. SelectAsync hands the single reused command and a
 * callback to the connection pool's ExecuteCommandAsync. The callback binds both parameters, reads
 * every row and turns each data blob into a DChangesetData through ProtoSerializer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    public class ChangesetDataByRuleIdWithLimitSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramRuleId;
        private readonly SQLiteParameter _paramLimit;
        
        public ChangesetDataByRuleIdWithLimitSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand
            {
                CommandText = @"SELECT data 
                                FROM changeset_data 
                                INNER JOIN rules_changeset_data 
                                      ON rules_changeset_data.changeset_data_id = changeset_data.id 
                                WHERE rules_changeset_data.rule_id = ?
                                LIMIT ?"
            };

            // Positional "?" parameters are bound in the order they are added, so the rule id has
            // to be added before the limit to match the SQL.
            _paramRuleId = new SQLiteParameter { DbType = DbType.Guid };
            _paramLimit  = new SQLiteParameter { DbType = DbType.Int32 };

            _command.Parameters.Add(_paramRuleId);
            _command.Parameters.Add(_paramLimit);
        }

        public async Task<IReadOnlyList<DChangesetData>> SelectAsync(Guid ruleId, int changesetsLimit)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                _paramRuleId.Value = ruleId;
                // SQLite treats a negative LIMIT as no upper bound. With no ORDER BY, the query
                // does not say which of the matching rows fill the cap.
                _paramLimit.Value  = changesetsLimit;

                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var changesetDataList = new List<DChangesetData>();
                    while (await reader.ReadAsync())
                    {
                        changesetDataList.Add(Deserialize((byte[])reader.GetValue(0)));
                    }
                    return changesetDataList;
                }
            });
        }

        private DChangesetData Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DChangesetData>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
