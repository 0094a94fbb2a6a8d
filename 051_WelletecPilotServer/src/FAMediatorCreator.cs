/*
 * Creates the famediator table, keyed by file_id, if it does not exist; unlike the other commands
 * here it runs synchronously on the connection it was given.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.Server
{
    internal class FAMediatorCreator : DisposableCommandBase
    {
        private const string COMMAND = @"CREATE TABLE IF NOT EXISTS [famediator]( [file_id] GUID NOT NULL PRIMARY KEY, [object_id] GUID NOT NULL, [fa_id] GUID NOT NULL)";

        public FAMediatorCreator(SQLiteConnection connection)
            : base(connection, COMMAND)
        {
        }

        public void Execute()
        {
            _command.ExecuteNonQuery();
        }
    }
}
