/*
 * Runs the previous step's attribute renames again under a new version stamp; keys that were
 * already renamed no longer match and are left alone.
 */
using System.Data.SQLite;
namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From19To20
    {
        public const string UPDATE =
@"
PRAGMA user_version = 20150731;
";
        public static void PreUpdate(SQLiteConnection connection)
        {
            From18To19.PreUpdate(connection);
        }
    }
}
