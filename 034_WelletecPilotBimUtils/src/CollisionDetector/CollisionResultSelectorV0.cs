/*
 * Reads collision rows for a journal view: optional filtering, ordering by date and paging. One
 * SQLiteCommand is reused, and its text and parameters are rebuilt on each Select before it runs.
 * Each row is decoded through the virtual CreateCollision, so the V1 subclass changes only how
 * rows are read. The parameterless Select groups rows by their pair of element ids instead of
 * returning a flat list.
 */
using System.Data.SQLite;
using System.Text;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    internal class CollisionResultSelectorV0 : ICollisionResultSelector
    {
        /// <summary>
        /// Created once and owned by this instance; it is released in Dispose, so the selector must
        /// be disposed after use.
        /// </summary>
        private readonly SQLiteCommand _command;
        private StringBuilder _commandTextBuilder;

        public CollisionResultSelectorV0(SQLiteConnection connection)
        {
            // This text is replaced before every execution, so it only matters if the command runs
            // before any Select call.
            _command = new SQLiteCommand(connection) { CommandText = "SELECT * FROM [collisions]" };
        }

        public ClientCollisionResults Select(JournalRequest request)
        {
            // Rebuilt on every call from the base query.
            _commandTextBuilder = new StringBuilder("SELECT * FROM [collisions]");
            // Clears the parameters from the previous call; otherwise a stale @id or @searchText
            // would remain bound to the reused command.
            _command.Parameters.Clear();
            if (request.HasSearchConditions)
            {
                _commandTextBuilder.Append("\n WHERE ");
                // The state filter applies only when StateId is a non-empty Guid.
                var isOneParameter = request.StateId != System.Guid.Empty;
                if (isOneParameter)
                {
                    _commandTextBuilder.Append("\n state_id = @id");
                    var queryParameters = new SQLiteParameter
                    {
                        DbType = System.Data.DbType.Guid,
                        ParameterName = "@id",
                        Value = request.StateId
                    };
                    _command.Parameters.Add(queryParameters);
                }

                if (!string.IsNullOrEmpty(request.SearchText))
                {
                    if (isOneParameter)
                    {
                        // The parentheses make the state condition apply to all three LIKE terms.
                        // Without them, "state_id = @id AND description LIKE x OR first_type LIKE
                        // x" would also return rows from other states.
                        _commandTextBuilder.Append("\n AND ( ");
                    }

                    _commandTextBuilder.Append("\n description LIKE @searchText");
                    _commandTextBuilder.Append("\n OR first_type LIKE @searchText");
                    _commandTextBuilder.Append("\n OR second_type LIKE @searchText");
                    _command.Parameters.Add(new SQLiteParameter
                    {
                        DbType = System.Data.DbType.String,
                        ParameterName = "@searchText",
                        Value = "%" + request.SearchText + "%"
                    });
                    if (isOneParameter)
                    {
                        _commandTextBuilder.Append(") ");
                    }
                }
            }

            // Only SortDirection.Ascending gives ASC; any other value sorts newest-first by the
            // date column.
            _commandTextBuilder.Append("\n ORDER BY date " + (request.SortDirection == SortDirection.Ascending ? "ASC" : "DESC"));
            // For example, Count 20 and Skip 40 give "LIMIT 20 OFFSET 40", which is rows 41–60 in
            // the chosen order.
            _commandTextBuilder.Append($"\n LIMIT {request.Count} OFFSET {request.Skip}");

            _command.CommandText = _commandTextBuilder.ToString();
            // The reader is disposed before returning, which leaves the shared command free for
            // the next call.
            using (var reader = _command.ExecuteReader())
            {
                var journalResponse = new ClientCollisionResults();
                while (reader.Read())
                {
                    var collision = CreateCollision(reader);
                    journalResponse.Collisions.Add(collision);
                }

                return journalResponse;
            }
        }

        /// <summary>
        /// Runs the same query-building steps with a new JournalRequest, so that type's defaults
        /// decide the filtering, order and paging. The rows are then grouped by their pair of ids.
        /// </summary>
        public CollisionResults Select()
        {
            _commandTextBuilder = new StringBuilder("SELECT * FROM [collisions]");
            _command.Parameters.Clear();
            var journalRequest = new JournalRequest();
            if (journalRequest.HasSearchConditions)
            {
                _commandTextBuilder.Append("\n WHERE ");
                var isOneParameter = journalRequest.StateId != System.Guid.Empty;
                if (isOneParameter)
                {
                    _commandTextBuilder.Append("\n state_id = @id");
                    var queryParameters = new SQLiteParameter
                    {
                        DbType = System.Data.DbType.Guid,
                        ParameterName = "@id",
                        Value = journalRequest.StateId
                    };
                    _command.Parameters.Add(queryParameters);
                }

                if (!string.IsNullOrEmpty(journalRequest.SearchText))
                {
                    if (isOneParameter)
                    {
                        _commandTextBuilder.Append("\n AND ( ");
                    }

                    _commandTextBuilder.Append("\n description LIKE @searchText");
                    _commandTextBuilder.Append("\n OR first_type LIKE @searchText");
                    _commandTextBuilder.Append("\n OR second_type LIKE @searchText");
                    _command.Parameters.Add(new SQLiteParameter
                    {
                        DbType = System.Data.DbType.String,
                        ParameterName = "@searchText",
                        Value = "%" + journalRequest.SearchText + "%"
                    });
                    if (isOneParameter)
                    {
                        _commandTextBuilder.Append(") ");
                    }
                }
            }

            _commandTextBuilder.Append("\n ORDER BY date " + (journalRequest.SortDirection == SortDirection.Ascending ? "ASC" : "DESC"));
            _commandTextBuilder.Append($"\n LIMIT {journalRequest.Count} OFFSET {journalRequest.Skip}");

            _command.CommandText = _commandTextBuilder.ToString();
            using (var reader = _command.ExecuteReader())
            {
                var journalResponse = new CollisionResults();
                while (reader.Read())
                {
                    var collision = CreateCollision(reader);
                    // Rows with the same first and second id go into one list, in query order.
                    var collisionId = new CollisionId(collision.FirstId, collision.SecondId);
                    if (journalResponse.Collisions.TryGetValue(collisionId, out var collisionsList))
                    {
                        collisionsList.Add(collision);
                    }
                    else
                    {
                        collisionsList = new System.Collections.Generic.List<Collision> { collision };
                        journalResponse.Collisions.Add(collisionId,collisionsList);
                    }
                }

                return journalResponse;
            }
        }

        /// <summary>
        /// Virtual so that subclasses can decode rows from a different schema layout while keeping
        /// the same query logic.
        /// </summary>
        public virtual Collision CreateCollision(SQLiteDataReader reader)
        {
            return CollisionResultCreatorV0.CreateCollision(reader);
        }

        public void Dispose()
        {
            _command?.Dispose();
        }
    }
}
