/*
 * Reuses From24To25.PreUpdate as its pre-update step; the SQL only changes user_version.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    static class From27To28
    {
        public const string UPDATE = @"
PRAGMA user_version = 20150731;
";

        public static void PreUpdate(SQLiteConnection connection)
        {
            From24To25.PreUpdate(connection);
        }
    }
}
