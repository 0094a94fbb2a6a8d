/*
 * SQL script dropping the tasks table and raising user_version.
 */
namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From15To16
    {

        public const string UPDATE =
@"
DROP TABLE [tasks];
PRAGMA user_version = 20141226;
";
    }
}
