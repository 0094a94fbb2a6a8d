/*
 * Adds an indexed GUID [identity] column to changesets, then sets SQLite user_version to 1.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    static class From0To1
    {
        public const string UPDATE = @"
ALTER TABLE [changesets] ADD COLUMN [identity] GUID;
CREATE INDEX [changesets_identity_index] ON [changesets]([identity]);
PRAGMA user_version = 1;
";
    }
}
