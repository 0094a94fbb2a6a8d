/*
 * Fetches every collision row for one pair of element ids. It uses a single command whose two Guid
 * parameters are created once; each Select call only assigns new values and runs the command
 * again. Rows are decoded by the virtual CreateCollision, which the V1 subclass overrides for its
 * layout. The caller must dispose the selector to release the command.
 */
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    internal class CollisionSelectorV0 : ICollisionSelector
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramFirstId;
        private readonly SQLiteParameter _paramSecondId;

        public CollisionSelectorV0(SQLiteConnection connection)
        {
            _command =
                new SQLiteCommand(connection)
                {
                    CommandText =
                        "SELECT * FROM [collisions] where first_id=@firstId AND second_id=@secondId"
                };
            _paramFirstId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@firstId" };
            _paramSecondId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@secondId" };
            _command.Parameters.Add(_paramFirstId);
            _command.Parameters.Add(_paramSecondId);
        }

        public IList<Collision> Select(CollisionId id)
        {
            // Parameter values overwrite those from the previous call, so an instance must not run
            // two Selects at once.
            _paramFirstId.Value = id.FirstId;
            _paramSecondId.Value = id.SecondId;
            using (var reader = _command.ExecuteReader())
            {
                var collisions = new List<Collision>();
                // ReSharper disable once InvertIf
                if (reader.Read())
                {
                    do
                    {
                        var collision = CreateCollision(reader);
                        collisions.Add(collision);
                    } while (reader.Read());
                }

                return collisions;
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        /// <summary>
        /// Overridden by CollisionSelectorV1 to read the version 1 row layout.
        /// </summary>
        protected virtual Collision CreateCollision(SQLiteDataReader reader)
        {
            return CollisionResultCreatorV0.CreateCollision(reader);
        }
    }
}
