/*
 * Creates the databaseid table, keyed by integer and holding a GUID, and sets user_version.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    static class From5To6
    {
        public const string UPDATE = @"
CREATE TABLE [databaseid] (
    [id] INTEGER PRIMARY KEY,
    [data] GUID
);
PRAGMA user_version = 20140507;
";
    }
}
