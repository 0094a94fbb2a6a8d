/*
 * Adds a GUID column named identity to changesets, plus an index on it for lookups by that value.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    class S1:DatabaseUpdateScriptSimple
    {
        protected override string SQL => @"
ALTER TABLE [changesets] ADD COLUMN [identity] GUID;
CREATE INDEX [changesets_identity_index] ON [changesets]([identity]);
";
        public override int PragmaToVersion => 1;
    }
}
