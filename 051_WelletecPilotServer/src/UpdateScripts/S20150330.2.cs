/*
 * Simple update script to version 20150330 whose SQL adds a notifications table with id and data
 * columns.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20150330 : DatabaseUpdateScriptSimple
    {
        protected override string SQL
        {
            get
            {
                // The index on id is not unique, so several rows may share one id.
                return @"
            CREATE TABLE [notifications] (
                [id] INTEGER,
                [data] BLOB
            );
            CREATE INDEX notifications_index ON [notifications] ( [id] );
";
            }
        }

        public override int PragmaToVersion
        {
            get { return 20150330; }
        }
    }
}
