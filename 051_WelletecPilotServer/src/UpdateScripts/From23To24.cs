/*
 * Creates a notifications table of integer ids and blob data, indexed on id, and sets
 * user_version.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    static class From23To24
    {
        public const string UPDATE = @"
            CREATE TABLE [notifications] (
                [id] INTEGER,
                [data] BLOB
            );
            CREATE INDEX notifications_index ON [notifications] ( [id] );
            PRAGMA user_version = 20150330;
            ";
    }
}
