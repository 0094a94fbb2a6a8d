/*
 * Records that a rule uses a changeset data record by writing the (rule_id, changeset_data_id)
 * pair into the rules_changeset_data link table, on the connection passed to the constructor.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server;

internal class RuleChangesetDataUpdater : IDisposable
{
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramRuleId;
    private readonly SQLiteParameter _paramChangesetId;

    public RuleChangesetDataUpdater(SQLiteConnection connection)
    {
        // If the pair forms a unique key, REPLACE turns a repeat link into an overwrite of the
        // same row instead of a duplicate. Parameters bind by position, so the rule id must be
        // added first.
        _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [rules_changeset_data] (rule_id, changeset_data_id) VALUES (?, ?)" };
        _paramRuleId = new SQLiteParameter { DbType = DbType.Guid };
        _paramChangesetId = new SQLiteParameter() { DbType = DbType.Guid };
        _command.Parameters.Add(_paramRuleId);
        _command.Parameters.Add(_paramChangesetId);
    }

    public async Task UpdateAsync(Guid ruleId, Guid changesetId)
    {
        _paramRuleId.Value = ruleId;
        _paramChangesetId.Value = changesetId;
            
        await _command.ExecuteNonQueryAsync();
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
