/*
 * Inserts a famediator row with a plain INSERT, so a file_id that already exists makes the call
 * throw.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.Server
{
    internal class FAMediatorFilesAdder : FAMediatorFilesAdderBase
    {
        private const string COMMAND = @"INSERT INTO [famediator] (file_id, object_id, fa_id) VALUES (?, ?, ?)";

        public FAMediatorFilesAdder(SQLiteConnection connection) : base(connection, COMMAND) { }
    }
}
