/*
 * Prepares three SQL commands and two person access objects on the main connection, then passes
 * them all, unexecuted, to a shared core routine. The commands find logins held by several rows,
 * look up ids for one login, and add a unique index on login.
 */
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts;

internal class S20250214_ClearDuplicatesPeopleAndAddIndexOnLogin : DatabaseUpdateScript
{
    public override int PragmaToVersion => Welletec.Pilot.Server.Core.UpdateScripts.S20250214_ClearDuplicatesPeopleAndAddIndexOnLogin.Version;

    /// <summary>
    /// Returns one row for each login value that occurs two or more times in people.
    /// </summary>
    private const string SELECT_LOGIN_HAVING_DUPLICATES_SCRIPT =  
        @"
SELECT login
FROM people
GROUP BY login
HAVING COUNT(*) > 1;
";
    private const string SELECT_ID_BY_LOGIN_SCRIPT =  
        @"
SELECT id       
FROM people
WHERE login = @login";
    /// <summary>
    /// SQLite rejects creating this unique index while any two rows share a non-null login, so it
    /// can only succeed once no such duplicates remain.
    /// </summary>
    private const string CREATE_UNIQ_INDEX_PEOPLE_SCRIPT =  
        @"CREATE UNIQUE INDEX people_login_index ON people(login)";

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        using var personFinder = new PersonFinder(connection.AsConnectionPool());
        using var personUpdater = new PersonUpdaterOld(connection);
        
        using var searchLoginsDuplicateCommand = new SQLiteCommand(SELECT_LOGIN_HAVING_DUPLICATES_SCRIPT, connection);
        using var getIdByLoginCommand = new SQLiteCommand(SELECT_ID_BY_LOGIN_SCRIPT, connection);
        using var createUniqueIndexOnPeopleTableCommand = new SQLiteCommand(CREATE_UNIQ_INDEX_PEOPLE_SCRIPT, connection);
        
        // No value is set here, so a login must be assigned to this parameter before each run of
        // getIdByLoginCommand.
        var loginParameter = new SQLiteParameter(DbType.String)
        {
            ParameterName = "@login"
        };
        getIdByLoginCommand.Parameters.Add(loginParameter);
        
        await Welletec.Pilot.Server.Core.UpdateScripts.S20250214_ClearDuplicatesPeopleAndAddIndexOnLogin.UpdateAsync(
            searchLoginsDuplicateCommand,
            getIdByLoginCommand,
            createUniqueIndexOnPeopleTableCommand,
            connection,
            personFinder.SelectAsync, 
            personUpdater.UpdateAsync);
    }
}
