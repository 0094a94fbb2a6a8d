/*
 * Prepares the SQL commands and the person lookup and update methods that a core routine uses to
 * remove repeated logins from the people table and then add a unique index on login. All commands
 * and helpers share one SQLite connection and are disposed when the method ends.
 */
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.UpdateScripts;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20250214_ClearDuplicatesPeopleAndAddIndexOnLogin : DatabaseUpdateScript
    {
        /// <summary>
        /// Returns each login held by more than one row, once per login. NULL logins fall into a
        /// single group here, although SQLite's unique index still allows many NULLs.
        /// </summary>
        private const string SELECT_LOGIN_HAVING_DUPLICATES_SCRIPT = "\r\nSELECT login\r\nFROM people\r\nGROUP BY login\r\nHAVING COUNT(*) > 1;\r\n";
        /// <summary>
        /// Lists every id for one login. A NULL login matches no row, because = never equals NULL.
        /// </summary>
        private const string SELECT_ID_BY_LOGIN_SCRIPT = "\r\nSELECT id       \r\nFROM people\r\nWHERE login = @login";
        /// <summary>
        /// Fails while any login still appears in more than one row, so it can only run after the
        /// duplicates are gone.
        /// </summary>
        private const string CREATE_UNIQ_INDEX_PEOPLE_SCRIPT = "CREATE UNIQUE INDEX people_login_index ON people(login)";

        public override int PragmaToVersion => Core.UpdateScripts.S20250214_ClearDuplicatesPeopleAndAddIndexOnLogin.Version;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using var personFinder = new PersonFinder(connection.AsConnectionPool());
            using var personUpdater = new PersonUpdaterOld(connection);

            using var searchLoginsDuplicateCommand = new SQLiteCommand(SELECT_LOGIN_HAVING_DUPLICATES_SCRIPT, connection);
            using var getIdByLoginCommand = new SQLiteCommand(SELECT_ID_BY_LOGIN_SCRIPT, connection);
            using var createUniqueIndexOnPeopleTableCommand = new SQLiteCommand(CREATE_UNIQ_INDEX_PEOPLE_SCRIPT, connection);

            // Has no value yet, so it must be set before each run of getIdByLoginCommand.
            var param = new SQLiteParameter(DbType.String) { ParameterName = "@login" };
            getIdByLoginCommand.Parameters.Add(param);

            await Core.UpdateScripts.S20250214_ClearDuplicatesPeopleAndAddIndexOnLogin.UpdateAsync(
                searchLoginsDuplicateCommand,
                getIdByLoginCommand,
                createUniqueIndexOnPeopleTableCommand,
                connection,
                personFinder.SelectAsync,
                personUpdater.UpdateAsync);
        }
    }
}
