/*
 * Tells whether any rule still links to a given changeset data id by looking for one row in
 * rules_changeset_data, on the connection passed to the constructor.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server;

internal class RuleChangesetChecker : IDisposable
{
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramChangesetDataId;
    public RuleChangesetChecker(SQLiteConnection connection)
    {
        // LIMIT 1 stops at the first link, so a data id used by three rules gives the same true as
        // one used by a single rule.
        _command = new SQLiteCommand(connection) { CommandText = "select 1 from [rules_changeset_data] WHERE changeset_data_id = ? limit 1" };
        _paramChangesetDataId = new SQLiteParameter { DbType = DbType.Guid };
        _command.Parameters.Add(_paramChangesetDataId);
    }

    public async Task<bool> CheckAsync(Guid changesetDataId)
    {
        _paramChangesetDataId.Value = changesetDataId;
            
        using (var reader = await _command.ExecuteReaderAsync())
        {
            if (await reader.ReadAsync())
                return true;
        }

        return false;
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
