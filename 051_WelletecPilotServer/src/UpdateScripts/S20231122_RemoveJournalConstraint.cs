/*
 * Only moves the database to its new version number; no migration code runs here.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20231122_RemoveJournalConstraint : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20231122;

        public S20231122_RemoveJournalConstraint()
        { }
    }
}
