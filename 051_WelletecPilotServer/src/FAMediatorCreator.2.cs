/*
 * Creates the famediator table if it is missing. file_id is the primary key, so each file appears
 * in at most one row. Execute runs synchronously, unlike the other commands here.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.Server
{
    internal class FAMediatorCreator : DisposableCommandBase
    {
        const string COMMAND = "CREATE TABLE IF NOT EXISTS [famediator]( [file_id] GUID NOT NULL PRIMARY KEY, [object_id] GUID NOT NULL, [fa_id] GUID NOT NULL)";

        public FAMediatorCreator(SQLiteConnection connection) : base(connection, COMMAND)
        {
        }

        public void Execute()
        {
            _command.ExecuteNonQuery();
        }
    }
}
