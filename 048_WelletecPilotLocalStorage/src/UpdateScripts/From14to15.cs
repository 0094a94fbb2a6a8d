/*
 * SQL script creating the tasks table keyed by GUID, then raising user_version.
 */
namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From14To15
    {
        public const string UPDATE = @"
CREATE TABLE [tasks] (
    [id] GUID PRIMARY KEY,
    [data] BLOB
);
PRAGMA user_version = 20141112;
";
    }
}
