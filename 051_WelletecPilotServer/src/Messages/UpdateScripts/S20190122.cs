/*
 * Creates the rules, changeset_data and rules_changeset_data tables in the main database. The last
 * table links rules to changeset data through a composite key, with foreign keys to both tables.
 */
using System.Data.SQLite;
using Welletec.Pilot.Server.UpdateScripts;
using System.Threading.Tasks;


namespace Welletec.Pilot.Server.Messages.UpdateScripts
{
    internal class S20190122 : DatabaseUpdateScript
    {
        private const string CREATE_RULES_TABLE = @"
            CREATE TABLE [rules] (
                [id] GUID PRIMARY KEY,
                [description] BLOB
            );

            CREATE TABLE [changeset_data] (
                [id] GUID PRIMARY KEY,
                [data] BLOB
            );

            CREATE TABLE [rules_changeset_data] (
                [rule_id] GUID,
                [changeset_data_id] GUID,
                PRIMARY KEY (rule_id, changeset_data_id)
                FOREIGN KEY(rule_id) REFERENCES rules(id),
                FOREIGN KEY(changeset_data_id) REFERENCES changeset_data(id)
            );  

            PRAGMA foreign_keys = ON;
";
        public override int PragmaToVersion => 20190122;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            await ExecuteSqlAsync(connection, CREATE_RULES_TABLE);
        }
    }
}
