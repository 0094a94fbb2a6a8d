/*
 * Reads all rows of the SQLite famediator table into FaMediatorItem objects. Each item links a
 * file id, an object id and the fa_id value. Select loads them into memory in one pass, and
 * Dispose frees the command.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;

namespace PostgresMigration
{
    internal class FaMediatorItem
    {
        public Guid FileId { get; set; }

        public Guid ObjectId { get; set; }

        public Guid FaId { get; set; }
    }

    internal class FAMediatorSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public FAMediatorSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT [file_id], [object_id], [fa_id] FROM [famediator]",
            };
        }

        public List<FaMediatorItem> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                var result = new List<FaMediatorItem>();
                while (reader.Read())
                {
                    // Columns are read by name, so their order in the select does not matter.
                    // Every column is cast straight to Guid, and a NULL in any of them throws.
                    var item = new FaMediatorItem
                    {
                        ObjectId = (Guid)reader["object_id"],
                        FaId = (Guid)reader["fa_id"],
                        FileId = (Guid)reader["file_id"]
                    };
                    result.Add(item);
                }
                return result;
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
