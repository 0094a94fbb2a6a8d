/*
 * Reads the first and second ids of every row in the collisions table and returns them as
 * CollisionId pairs. The command is built once and can run many times. A pair stored in several
 * rows appears once per row, so the list may contain duplicates.
 */
using System.Collections.Generic;
using System.Data.SQLite;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    internal class CollisionsIdsSelector : System.IDisposable
    {
        private readonly SQLiteCommand _command;
        public CollisionsIdsSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText =
                    "SELECT id, first_id, second_id FROM [collisions]"
            };
        }

        public IList<CollisionId> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                var ids = new List<CollisionId>();
                while (reader.Read())
                {
                    var id = new CollisionId((System.Guid) reader["first_id"], (System.Guid) reader["second_id"]);
                    ids.Add(id);
                }

                return ids;
            }
        }

        public void Dispose()
        {
            // The null-conditional operator lets Dispose finish quietly even if _command is null.
            _command?.Dispose();
        }
    }
}
