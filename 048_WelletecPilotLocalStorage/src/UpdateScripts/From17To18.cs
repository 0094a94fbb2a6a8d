/*
 * SQL script creating the notifications table keyed by GUID, then raising user_version.
 */
namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From17To18
    {
        public const string UPDATE = @"
CREATE TABLE [notifications] (
    [id] GUID PRIMARY KEY,
    [data] BLOB
);
PRAGMA user_version = 20150325;
";
    }
}
