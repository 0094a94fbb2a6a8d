/*
 * Adds a nullable last_change column and an index on it to both the people and organisationunits
 * tables. It then hands person and org-unit readers and writers on the same connection to the core
 * routine.
 */
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.UpdateScripts;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20250511_OrgUnit_Person_LastChange : DatabaseUpdateScript
    {
        /// <summary>
        /// ALTER TABLE ADD COLUMN has no IF NOT EXISTS form, so running this again on a table that
        /// already has last_change fails. Only the index statements are guarded.
        /// </summary>
        private const string ALTER_TABLE_SCRIPT = @"
ALTER TABLE [people] add column last_change INTEGER;
CREATE INDEX IF NOT EXISTS [idx_people_last_change] ON [people] ([last_change]);
ALTER TABLE [organisationunits] add column last_change INTEGER;
CREATE INDEX IF NOT EXISTS [idx_organisationunits_last_change] ON [organisationunits] ([last_change]);
";

        public override int PragmaToVersion => 20250511;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // The schema change runs and its command is disposed before any selector or updater is
            // created. Existing rows start with NULL in the new columns.
            using (var command = new SQLiteCommand(ALTER_TABLE_SCRIPT, connection))
                await command.ExecuteNonQueryAsync();

            using var personSelector = new PersonSelector(connection.AsConnectionPool());
            using var personDataUpdater = new PersonDataUpdater(connection);
            using var orgUnitSelector = new OrganizationUnitSelector(connection.AsConnectionPool());
            using var orgUnitUpdater = new OrganizationUnitUpdater(connection);
            await Welletec.Pilot.Core.UpdateScripts.S20250511_OrgUnit_Person_LastChange.UpdateAsync(personSelector, personDataUpdater, orgUnitSelector, orgUnitUpdater);
        }
    }
}
