/*
 * SQL script creating the organisationunits table, then setting user_version to 3.
 */
namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From2To3
    {
        public const string UPDATE =
@"
CREATE TABLE [organisationunits] (
    [id] INTEGER PRIMARY KEY,
    [data] BLOB
);

PRAGMA user_version = 3;
";
    }
}
