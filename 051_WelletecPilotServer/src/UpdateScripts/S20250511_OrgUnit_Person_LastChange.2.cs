/*
 * Adds a last_change column and an index on it to both people and organisationunits, then runs a
 * shared core update with person and organization unit selectors and updaters on the same
 * connection.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.DataBase;
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts;

public class S20250511_OrgUnit_Person_LastChange : DatabaseUpdateScript
{
    public override int PragmaToVersion => 20250511;
    /// <summary>
    /// ADD COLUMN has no IF NOT EXISTS form in SQLite, so unlike the index lines it errors if the
    /// column already exists; existing rows get NULL in the new column.
    /// </summary>
    private const string ALTER_TABLE_SCRIPT = @"
ALTER TABLE [people] add column last_change INTEGER;
CREATE INDEX IF NOT EXISTS [idx_people_last_change] ON [people] ([last_change]);
ALTER TABLE [organisationunits] add column last_change INTEGER;
CREATE INDEX IF NOT EXISTS [idx_organisationunits_last_change] ON [organisationunits] ([last_change]);
";
    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        // System.Data.SQLite runs every statement in the text, and the schema change is awaited
        // before any selector or updater is created.
        using (var command = new SQLiteCommand(ALTER_TABLE_SCRIPT, connection))
            await command.ExecuteNonQueryAsync();
        
        using var personSelector = new PersonSelector(connection.AsConnectionPool());
        using var personDataUpdater = new PersonDataUpdater(connection);
        
        using var orgUnitSelector = new OrganizationUnitSelector(connection.AsConnectionPool());
        using var orgUnitUpdater = new OrganizationUnitUpdater(connection);
        
        await Welletec.Pilot.Core.UpdateScripts.S20250511_OrgUnit_Person_LastChange.UpdateAsync(personSelector, personDataUpdater, orgUnitSelector, orgUnitUpdater);
    }
}
