/*
 * Prepares the people table for a unique index on login. Three SQL texts are wrapped in commands
 * on this connection and handed to the shared routine, along with the person lookup and the old
 * person upsert as callbacks. PostgreSQL's CREATE UNIQUE INDEX fails while any login appears
 * twice, so the index command can only succeed after the duplicates are removed.
 */
using Welletec.Pilot.DataClasses;
using log4net;
using Npgsql;
using System.Threading.Tasks;
using Update = Welletec.Pilot.Server.Core.UpdateScripts.S20250214_ClearDuplicatesPeopleAndAddIndexOnLogin;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    internal class S20250214_ClearDuplicatesPeopleAndAddIndexOnLogin : DatabaseUpdateScript
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(S20250214_ClearDuplicatesPeopleAndAddIndexOnLogin));

        /// <summary>
        /// Returns each login held by two or more rows exactly once. For rows with logins a, a and
        /// b it returns only a.
        /// </summary>
        private const string SELECT_LOGIN_HAVING_DUPLICATES_SCRIPT = @"
SELECT login
FROM people
GROUP BY login
HAVING COUNT(*) > 1;
";

        private const string SELECT_ID_BY_LOGIN_SCRIPT = @"
SELECT id       
FROM people
WHERE login = @login;";

        /// <summary>
        /// The index has no IF NOT EXISTS, so it fails if people_login_index already exists.
        /// </summary>
        private const string CREATE_UNIQ_INDEX_PEOPLE_SCRIPT = @"CREATE UNIQUE INDEX people_login_index ON people(login);";


        public override int PragmaToVersion => Update.Version;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            using (var personFinder = new PersonFinder(connection))
            using (var personUpdater = new PersonUpdaterOld(connection))
            using (var searchLoginsDuplicateCommand = new NpgsqlCommand(SELECT_LOGIN_HAVING_DUPLICATES_SCRIPT, connection))
            using (var getIdByLoginCommand = new NpgsqlCommand(SELECT_ID_BY_LOGIN_SCRIPT, connection))
            using (var createUniqueIndexOnPeopleTableCommand = new NpgsqlCommand(CREATE_UNIQ_INDEX_PEOPLE_SCRIPT, connection))
            {
                var pLogin = new NpgsqlParameter { ParameterName = "@login" };
                getIdByLoginCommand.Parameters.Add(pLogin);

                await Update.UpdateAsync(searchLoginsDuplicateCommand, getIdByLoginCommand, createUniqueIndexOnPeopleTableCommand,connection, personFinder.SelectAsync, personUpdater.UpdateAsync);
            }
        }
    }
}
