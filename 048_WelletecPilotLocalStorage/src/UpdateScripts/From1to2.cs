/*
 * SQL script creating the keyless current table, then setting user_version to 2.
 */
namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From1To2
    {
        public const string UPDATE =
@"
CREATE TABLE [current] (
    [data] BLOB
);
PRAGMA user_version = 2;
";
    }
}
