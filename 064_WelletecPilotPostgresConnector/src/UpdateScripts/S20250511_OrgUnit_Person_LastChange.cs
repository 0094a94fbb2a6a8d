/*
 * Adds a nullable integer last_change column, each with its own index, to both people and
 * organisationunits. The shared routine then reads people and units through the selectors and
 * writes them through the data updaters. The DDL runs and completes before the updaters are
 * created, so the columns exist for anything the routine writes. The ADD COLUMN statements have no
 * IF NOT EXISTS, so a second run fails on the existing columns.
 */
using System.Threading.Tasks;
using Npgsql;
using Update = Welletec.Pilot.Core.UpdateScripts.S20250511_OrgUnit_Person_LastChange;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    public class S20250511_OrgUnit_Person_LastChange : DatabaseUpdateScript
    {
        private const string ALTER_TABLE_SCRIPT = @"
ALTER TABLE people add column last_change INTEGER;
CREATE INDEX idx_people_last_change ON people(last_change);
ALTER TABLE organisationunits add column last_change INTEGER;
CREATE INDEX idx_organisationunits_last_change ON organisationunits(last_change);
";
        public override int PragmaToVersion => 20250511;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            using (var command = new NpgsqlCommand(ALTER_TABLE_SCRIPT, connection))
                await command.ExecuteNonQueryAsync();
            
            using (var personSelector = new PersonSelector(connection))
            using (var personDataUpdater = new PersonDataUpdater(connection))
            using (var orgUnitSelector = new OrganizationUnitSelector(connection))
            using (var orgUnitUpdater = new OrganizationUnitUpdater(connection))
                await Update.UpdateAsync(
                    personSelector, personDataUpdater, orgUnitSelector, orgUnitUpdater);
        }
    }
}
