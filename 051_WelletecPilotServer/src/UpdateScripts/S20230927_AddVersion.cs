/*
 * Only raises the database version number; it runs no migration of its own.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20230927_AddVersion : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20230907;

        public S20230927_AddVersion()
        { }
    }
}
