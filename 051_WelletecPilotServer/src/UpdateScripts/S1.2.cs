using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Adds a nullable identity column to changesets and indexes it for lookups by identity.
    /// </summary>
    class S1 : DatabaseUpdateScriptSimple
    {
        protected override string SQL
        {
            get
            {
                var result = @"
ALTER TABLE [changesets] ADD COLUMN [identity] GUID;
CREATE INDEX [changesets_identity_index] ON [changesets]([identity]);
";
                return result;
            }
        }

        /// <summary>
        /// Schema version that the database is moved to after this script.
        /// </summary>
        public override int PragmaToVersion => 1;

    }

}
