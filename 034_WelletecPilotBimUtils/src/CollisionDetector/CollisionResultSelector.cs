/*
 * Runs the read queries on the collision and model-part tables, using commands prepared by
 * CollisionResultCreator for the database version. Three commands are built once. The listing
 * command's text is rebuilt on every Select from its base text, with WHERE, ORDER BY and LIMIT
 * added. The exact-pair command has reusable id parameters, and the third command lists model-part
 * ids. Rows from the listing and exact commands become Collision objects through
 * CollisionResultCreator.ReadCollision with the same version. Version 1 and below have no
 * model-part columns, so those paths skip model-part parameters and columns. SelectIds runs the
 * listing command as it stands, so its rows depend on the text left by the last Select.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Text;
using Welletec.Pilot.BimUtils.Serialization;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    public class CollisionResultSelector : ICollisionResultSelector
    {
        /// <summary>
        /// The listing command; each Select call replaces its CommandText, and Select(request) also
        /// replaces its parameters.
        /// </summary>
        private readonly SQLiteCommand _command;

        /// <summary>
        /// Finds the rows for one node pair. Its parameters are attached once in the constructor,
        /// and each Select(CollisionId) only assigns their values.
        /// </summary>
        private readonly SQLiteCommand _exactCollisionsCommand;

        private readonly SQLiteCommand _modelPartsCommand;

        /// <summary>
        /// Kept as fields so Select(CollisionId) can set the values without rebuilding the
        /// command's parameter list.
        /// </summary>
        private readonly SQLiteParameter _paramFirstId;
        private readonly SQLiteParameter _paramSecondId;
        private readonly SQLiteParameter _paramFirstModelPartId;
        private readonly SQLiteParameter _paramSecondModelPartId;

        /// <summary>
        /// Rebuilt on each call from _baseCommandText; _command.CommandText is then overwritten with
        /// the full query.
        /// </summary>
        private StringBuilder _commandTextBuilder;

        private readonly string _baseCommandText;

        /// <summary>
        /// The constructor overwrites this value; IsContainsModelPartRef compares it with 1.
        /// </summary>
        private readonly long _version = 3;

        public CollisionResultSelector(SQLiteConnection connection, long version)
        {
            _version = version;
            _command = CollisionResultCreator.SelectCollissionsCommand(connection, version);
            // The text is captured before any call changes CommandText, so each Select can start
            // again from the plain query.
            _baseCommandText = _command.CommandText;
            _exactCollisionsCommand = CollisionResultCreator.SelectExactCollisionCommand(connection, version);
            _modelPartsCommand = CollisionResultCreator.SelectModelPartsCommand(connection, version);
            _paramFirstId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@firstId" };
            _paramSecondId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@secondId" };
            _paramFirstModelPartId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@firstModelPartId" };
            _paramSecondModelPartId = new SQLiteParameter { DbType = DbType.Guid,ParameterName = "@secondModelPartId" };


            
            _exactCollisionsCommand.Parameters.Add(_paramFirstId);
            _exactCollisionsCommand.Parameters.Add(_paramSecondId);
            // The model-part parameters are attached only for versions above 1. On version 1,
            // Select(CollisionId) still sets their values, but they are not part of the command.
            if (IsContainsModelPartRef())
            {
                _exactCollisionsCommand.Parameters.Add(_paramFirstModelPartId);
                _exactCollisionsCommand.Parameters.Add(_paramSecondModelPartId);
            }
        }

        private bool IsContainsModelPartRef()
        {
            // Version 1 databases are treated as having no model-part references.
            return _version > 1;
        }

        public List<Guid> GetAffectedModelParts()
        {
            var result = new List<Guid>();
            // On version 1 there is nothing to query, so an empty list is returned without
            // touching the database.
            if (!IsContainsModelPartRef())
                return result;
            using (var reader = _modelPartsCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    // The part_id value is cast directly to Guid, so a NULL or non-Guid value
                    // throws InvalidCastException.
                    result.Add((Guid) reader["part_id"]);
                }
                return result;
            }
        }

        public ICollisionResults Select(JournalRequest request)
        {
            // Starts from the command's original text, with no earlier WHERE, ORDER BY or LIMIT.
            _commandTextBuilder = new StringBuilder(_baseCommandText);
            // The parameters of the previous call are removed, so names such as @id are not added
            // twice.
            _command.Parameters.Clear();
            if (request.HasSearchConditions)
            {
                _commandTextBuilder.Append("\n WHERE ");
                // Guid.Empty means no state filter.
                var hasStateId = request.StateId != Guid.Empty;
                if (hasStateId)
                {
                    _commandTextBuilder.Append("\n state_id = @id");
                    var p = new SQLiteParameter {DbType = DbType.Guid, ParameterName = "@id"};
                    p.Value = request.StateId;
                    _command.Parameters.Add(p);
                }
                if (!string.IsNullOrEmpty(request.SearchText))
                {
                    // With a state filter, the text conditions are wrapped in parentheses, so the
                    // OR branches stay inside the AND and cannot match rows of other states.
                    if (hasStateId)
                    {
                        _commandTextBuilder.Append("\n AND ( ");
                    }
                    _commandTextBuilder.Append($"\n {CollisionResultCreator.GetCounterFieldName(_version)} LIKE @searchText");
                    AddLikeParameter("@searchText", request.SearchText);
                    // Type filters are read only when SearchText is set; a type given without
                    // search text adds nothing to the query.
                    if (!string.IsNullOrEmpty(request.FirstElementType))
                    {
                        AddLikeParameter("@firstType", request.FirstElementType);
                        // With both types, the pair matches in either column order; with only the
                        // first type, it matches that type in either column.
                        if (!string.IsNullOrEmpty(request.SecondElementType))
                        {
                            AddLikeParameter("@secondType", request.SecondElementType);
                            _commandTextBuilder.Append("\n OR (first_type LIKE @firstType AND second_type LIKE @secondType)");
                            _commandTextBuilder.Append("\n OR (first_type LIKE @secondType AND second_type LIKE @firstType)");
                        }
                        else
                        {
                            _commandTextBuilder.Append("\n OR first_type LIKE @firstType");
                            _commandTextBuilder.Append("\n OR second_type LIKE @firstType");
                        }
                    }
                    if (hasStateId)
                    {
                        _commandTextBuilder.Append(") ");
                    }
                }
            }
            // The column name is the SortingPropertyName member name in lower case, joined into
            // the SQL, so every member has to name an existing column.
            _commandTextBuilder.Append("\n ORDER BY " + request.PropertyName.ToString().ToLowerInvariant()
                                        + " " + (request.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC"));
            // Count defaults to int.MaxValue, so an unset request reads all rows from Skip onward.
            _commandTextBuilder.Append($"\n LIMIT {request.Count} OFFSET {request.Skip}");
            _command.CommandText = _commandTextBuilder.ToString();
            using (var reader = _command.ExecuteReader())
            {
                var result = new CollisionResults();
                while (reader.Read())
                {
                    var collision = ReadCollision(reader);
                    result.Add(collision);
                }
                return result;
            }
        }

        private void AddLikeParameter(string name, string value)
        {
            var p = new SQLiteParameter { DbType = DbType.String, ParameterName = name };
            // The value is wrapped in %, so LIKE matches it anywhere in the column. Any % or _
            // inside the value still acts as a wildcard.
            p.Value = "%" + value + "%";
            _command.Parameters.Add(p);
        }

        public ICollisionResults Select()
        {
            // A new JournalRequest has no StateId and no search text, so the WHERE branch is
            // skipped. The result is every row ordered by date, ascending (the default
            // ListSortDirection value), from offset 0.
            _commandTextBuilder = new StringBuilder(_baseCommandText);
            var request = new JournalRequest();
            if (request.HasSearchConditions)
            {
                _commandTextBuilder.Append("\n WHERE ");
                if (request.StateId != Guid.Empty)
                {
                    _commandTextBuilder.Append("\n state_id = @id");
                    var p = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@id" };
                    p.Value = request.StateId;
                    _command.Parameters.Add(p);
                }
            }
            // The sort column here is always date, unlike Select(request), which takes it from
            // PropertyName.
            _commandTextBuilder.Append("\n ORDER BY date " + GetSortDirectionFormatString(request.SortDirection));
            _commandTextBuilder.Append($"\n LIMIT {request.Count} OFFSET {request.Skip}");
            _command.CommandText = _commandTextBuilder.ToString();
            using (var reader = _command.ExecuteReader())
            {
                var result = new CollisionResults();
                while (reader.Read())
                {
                    var collision = ReadCollision(reader);
                    result.Add(collision);
                }
                return result;
            }
        }

        private static string GetSortDirectionFormatString(ListSortDirection direction)
        {
            return direction == ListSortDirection.Ascending ? "ASC" : "DESC";
        }

        public Collision ReadCollision(SQLiteDataReader reader)
        {
            return CollisionResultCreator.ReadCollision(reader, _version);
        }

        public IList<CollisionId> SelectIds()
        {
            // No text or parameters are set here, so the query is whatever the constructor or the
            // last Select left on _command.
            using (var reader = _command.ExecuteReader())
            {
                var bag = new List<CollisionId>();
                while (reader.Read())
                {
                    // Version 1 rows get Guid.Empty as the model-part id of both nodes.
                    var id1 = new IfcNodeId((Guid)reader["first_id"],
                        IsContainsModelPartRef() ? (Guid)reader["first_modelpart_id"] : Guid.Empty);
                    
                    var id2 = new IfcNodeId((Guid)reader["second_id"], 
                        IsContainsModelPartRef() ? (Guid)reader["second_modelpart_id"] : Guid.Empty);

                    // CollisionId reorders the pair, so the ids match those built elsewhere from
                    // the same two nodes.
                    var collisionId = new CollisionId(id1, id2);
                    bag.Add(collisionId);
                }
                return bag;
            }
        }

        public IList<Collision> Select(CollisionId id)
        {
            // Values are assigned to the shared parameter objects already attached to
            // _exactCollisionsCommand. The ids come from a CollisionId, so they are already in
            // NodeId order.
            _paramFirstId.Value = id.FirstId.NodeId;
            _paramSecondId.Value = id.SecondId.NodeId;
            _paramFirstModelPartId.Value = id.FirstId.ModelPartId;
            _paramSecondModelPartId.Value = id.SecondId.ModelPartId;
            
            using (var reader = _exactCollisionsCommand.ExecuteReader())
            {
                var bag = new List<Collision>();
                while (reader.Read())
                {
                    var element = ReadCollision(reader);
                    bag.Add(element);
                }

                return bag;
            }
        }

        public void Dispose()
        {
            _command.Dispose();
            _exactCollisionsCommand.Dispose();
        }
    }
}
