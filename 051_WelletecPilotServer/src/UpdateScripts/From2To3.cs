/*
 * SQL script whose only effect is setting the SQLite user_version.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    static class From2To3
    {
        public const string UPDATE = @"
PRAGMA user_version = 26112013;
";
    }
}
