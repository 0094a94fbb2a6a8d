/*
 * Only raises the database version number; it has no update body of its own.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20241205_MoveIndexes : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20241205;
    }
}
