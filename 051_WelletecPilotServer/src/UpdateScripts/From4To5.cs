/*
 * Creates the organisationunits table, with integer primary keys and blob data, then sets
 * user_version.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    static class From4To5
    {
        public const string UPDATE = @"
CREATE TABLE [organisationunits] (
    [id] INTEGER PRIMARY KEY,
    [data] BLOB
);
PRAGMA user_version = 20131127;
";
    }
}
