/*
 * Removes the link between one rule and one changeset data record from rules_changeset_data, on
 * the connection passed to the constructor. This command does not touch the changeset_data row
 * itself.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server;

internal class RuleChangesetDataDeletor : IDisposable
{
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramRuleId;
    private readonly SQLiteParameter _paramChangesetDataId;
    public RuleChangesetDataDeletor(SQLiteConnection connection)
    {
        // Both ids must match, so other rules linked to the same data are left alone. A pair with
        // no row deletes nothing.
        _command = new SQLiteCommand(connection) { CommandText = "DELETE FROM [rules_changeset_data] WHERE rule_id = ? AND changeset_data_id = ?" };
        _paramRuleId = new SQLiteParameter { DbType = DbType.Guid };
        _paramChangesetDataId = new SQLiteParameter { DbType = DbType.Guid };
        _command.Parameters.Add(_paramRuleId);
        _command.Parameters.Add(_paramChangesetDataId);
    }

    public async Task DeleteAsync(Guid ruleId, Guid changesetId)
    {
        _paramRuleId.Value = ruleId;
        _paramChangesetDataId.Value = changesetId;

        await _command.ExecuteNonQueryAsync();
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
