/*
 * Inserts a famediator row with INSERT OR IGNORE, so a duplicate file_id is skipped silently and
 * the existing row keeps its values.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.Server
{
    internal class FAMediatorFilesAdderNonstrict : FAMediatorFilesAdderBase
    {
        private const string COMMAND = @"INSERT OR IGNORE INTO [famediator] (file_id, object_id, fa_id) VALUES (?, ?, ?)";

        public FAMediatorFilesAdderNonstrict(SQLiteConnection connection) : base(connection, COMMAND)
        {
        }
    }
}
