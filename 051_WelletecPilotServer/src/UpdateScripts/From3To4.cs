/*
 * SQL script whose only effect is setting the SQLite user_version.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    static class From3To4
    {
        public const string UPDATE = @"
PRAGMA user_version = 20131126;
";
    }
}
