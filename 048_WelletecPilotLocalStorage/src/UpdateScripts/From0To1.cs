/*
 * SQL script creating the people table, then setting user_version to 1.
 */
namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From0To1
    {
        public const string UPDATE =
@"
CREATE TABLE [people] (
    [id] INTEGER PRIMARY KEY,
    [data] BLOB
);
PRAGMA user_version = 1;
";
    }
}
