/*
 * Reads a SQLite model-part database that stores nodes and tessellations as one row per object and
 * revision, with revisions held as text timestamps. The constructor prepares each query once as a
 * BimDatabaseAdapterCommand. Every public read borrows a pooled command, fills its parameters via
 * ConvertDateTime and turns rows into IfcNode or Tessellation objects through ReadNode and
 * ReadTessellation. Range reads pick an ascending or a descending query depending on the order of
 * the two versions. GetNodesToCompare sorts nodes into added, removed and modified between two
 * revisions. Attribute reads return empty results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using Welletec.Pilot.BimUtils.Serialization;
using Welletec.Pilot.BimUtils.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimUtils.Database.BimReaders
{
    public class BimDatabaseReaderAdapterV0 : IBimDatabaseReaderAdapter
    {
        #region private fields

        /// <summary>
        /// Set by Dispose and read through CheckDisposed.
        /// </summary>
        private volatile bool _isDisposed;

        /// <summary>
        /// Each of these fields owns one prepared query and its command pool, and Dispose disposes
        /// all of them together.
        /// </summary>
        private readonly BimDatabaseAdapterCommand _allNodesSelector;
        private readonly BimDatabaseAdapterCommand _allTessellationsSelector;
        private readonly BimDatabaseAdapterCommand _nodesSelectorAscending;
        private readonly BimDatabaseAdapterCommand _nodesSelectorDescending;

        private readonly BimDatabaseAdapterCommand _singleNodeSelector;
        private readonly BimDatabaseAdapterCommand _nodesCountSelector;
        private readonly BimDatabaseAdapterCommand _nodeHistorySelector;
        private readonly BimDatabaseAdapterCommand _nodesToCompareSelector;

        private readonly BimDatabaseAdapterCommand _tessellationsSelectorAscending;
        private readonly BimDatabaseAdapterCommand _tessellationsSelectorDescending;
        private readonly BimDatabaseAdapterCommand _tessellationsToCompareSelector;

        private readonly BimDatabaseAdapterCommand _singleTessellationSelector;


        #endregion private fields

        #region constructors

        public BimDatabaseReaderAdapterV0(SQLiteConnection connection, IModelPartInfo modelPartInfo)
        {
            ModelPartInfo = modelPartInfo;
            // Column order matches ReadNode: object_id, revision, parent_id, name, type, data,
            // placement. Every revision row is returned, not only the newest.
            _allNodesSelector = new BimDatabaseAdapterCommand(connection,
                setup => setup
                    .WithCommandText(@"SELECT object_id, revision, parent_id, name, type, data, placement FROM nodes "));

            // SELECT * relies on the table's columns coming back as id, object_id, revision, data,
            // the positions that ReadTessellation reads.
            _allTessellationsSelector = new BimDatabaseAdapterCommand(connection,
                setup => setup
                    .WithCommandText(@"SELECT * FROM tessellations "));

            // For the given id, SQLite takes the other columns from the row holding MAX(revision),
            // so the result is the newest tessellation at or before @revision.
            _singleTessellationSelector = new BimDatabaseAdapterCommand(connection, setup =>
                setup.WithCommandParameter("@revision", DbType.Int64)
                    .WithCommandParameter("@id", DbType.Guid)
                    .WithCommandText(
                        @"SELECT id, object_id, MAX(revision) as revision, data FROM tessellations WHERE revision <= @revision AND id = @id GROUP BY id "));


            // For each object with rows in (@revisionFrom, @revisionTo], returns its newest row in
            // that range. SQLite fills the bare columns from the row holding MAX(revision).
            _nodesSelectorAscending = new BimDatabaseAdapterCommand(connection,
                setup => setup
                    .WithCommandParameter("@revisionFrom", DbType.String)
                    .WithCommandParameter("@revisionTo", DbType.String)
                    .WithCommandText(@"SELECT object_id, MAX(revision) as revision, parent_id, name, type, data, placement FROM nodes WHERE revision <= @revisionTo AND revision > @revisionFrom GROUP BY object_id "));

            // Used when going back in time. For each object with a row in (@revisionTo,
            // @revisionFrom], returns its newest row at or before @revisionTo. The LEFT OUTER JOIN
            // keeps objects that have no such earlier row; their B columns are null, so ReadNode
            // gives them Revision DateTime.MinValue and, because name and type are null, state
            // Removed.
            _nodesSelectorDescending = new BimDatabaseAdapterCommand(connection,
                setup => setup
                    .WithCommandParameter("@revisionFrom", DbType.String)
                    .WithCommandParameter("@revisionTo", DbType.String)
                    .WithCommandText(
                        @"SELECT A.object_id as object_id, MAX(B.revision) as revision, B.parent_id as parent_id,  B.name as name, B.type as type, B.data as data, B.placement as placement FROM nodes as A LEFT OUTER JOIN nodes AS B ON B.revision < A.revision AND A.object_id = B.object_id AND B.revision <= @revisionTo WHERE A.revision <= @revisionFrom AND A.revision > @revisionTo GROUP BY A.object_id"));

            // Gives one object's state as of @revision: its newest row at or before that revision,
            // or no row if none exists.
            _singleNodeSelector = new BimDatabaseAdapterCommand(connection, setup => setup
                .WithCommandParameter("@revision", DbType.String)
                .WithCommandParameter("@id", DbType.Guid)
                .WithCommandText(
                    @"SELECT object_id, MAX(revision) as revision, parent_id, name, type, data, placement FROM nodes WHERE revision <= @revision AND object_id = @id GROUP BY object_id"));

            // Counts objects with at least one row in (@revisionFrom, @revisionTo]. Unlike
            // GetNodes, this query has no descending form.
            _nodesCountSelector = new BimDatabaseAdapterCommand(connection, setup => setup
                .WithCommandParameter("@revisionFrom", DbType.String)
                .WithCommandParameter("@revisionTo", DbType.String)
                .WithCommandText(@"SELECT COUNT(*) as ctx FROM ( SELECT object_id, MAX(revision) as revision FROM nodes WHERE revision <= @revisionTo AND revision > @revisionFrom GROUP BY object_id ) "));

            // Returns rows at or after @revision, newest first. @limit caps the count, and
            // GetNodeHistory's default of int.MaxValue leaves it effectively unbounded.
            _nodeHistorySelector = new BimDatabaseAdapterCommand(connection, setup => setup
                .WithCommandParameter("@revision", DbType.String)
                .WithCommandParameter("@id", DbType.Guid)
                .WithCommandParameter("@limit", DbType.Int32)
                .WithCommandText(
                    @"SELECT object_id, revision, parent_id, name, type, data, placement FROM nodes WHERE revision >= @revision AND object_id = @id ORDER BY revision DESC LIMIT @limit"));

            // A is each object's newest row in (@revisionFrom, @revisionTo]. B is its newest row
            // at or before @revisionFrom, or all nulls when there is none. Result columns by
            // index: 0 object_id, 1 type, 2 new_revision, 3 old_revision, 4 new_parent_id, 5
            // old_parent_id, 6 new_name, 7 old_name, 8 new_data, 9 old_data, 10 new_placement, 11
            // old_placement.
            _nodesToCompareSelector = new BimDatabaseAdapterCommand(connection,
                setup => setup
                    .WithCommandParameter("@revisionFrom", DbType.String)
                    .WithCommandParameter("@revisionTo", DbType.String)
                    .WithCommandText(@"SELECT A.object_id as object_id, A.type as type, A.revision as new_revision, MAX(B.revision) as old_revision, A.parent_id as new_parent_id, B.parent_id as old_parent_id, A.name as new_name, B.name as old_name, A.data as new_data, B.data as old_data, A.placement as new_placement, B.placement as old_placement FROM (  SELECT object_id, type, MAX(revision) as revision, parent_id, name, data, placement  FROM nodes  WHERE revision <= @revisionTo AND revision > @revisionFrom  GROUP BY object_id ) as A LEFT JOIN nodes as B ON A.object_id = B.object_id AND B.revision <= @revisionFrom GROUP BY A.object_id"));

            // Returns tessellations of each object changed in the range whose revision equals that
            // object's newest node revision in the range.
            _tessellationsSelectorAscending = new BimDatabaseAdapterCommand(connection,
                setup => setup
                    .WithCommandParameter("@revisionFrom", DbType.String)
                    .WithCommandParameter("@revisionTo", DbType.String)
                    .WithCommandText(@"SELECT B.id, B.object_id, B.revision,B.data FROM ( SELECT object_id,  MAX(revision) as revision  FROM nodes  WHERE revision <= @revisionTo AND revision > @revisionFrom  GROUP BY object_id) as A INNER JOIN tessellations as B ON A.object_id = B.object_id AND B.revision = A.revision"));

            // Returns tessellations at the revision the descending node query picks for each
            // object. Objects with no earlier row get a null revision, and since the INNER JOIN on
            // equality never matches null, they contribute nothing.
            _tessellationsSelectorDescending = new BimDatabaseAdapterCommand(connection,
                setup => setup
                    .WithCommandParameter("@revisionFrom", DbType.String)
                    .WithCommandParameter("@revisionTo", DbType.String)
                    .WithCommandText(@"SELECT B.id, B.object_id, B.revision, B.data FROM (  SELECT A.object_id as object_id,  MAX(B.revision) as revision  FROM nodes as A  LEFT OUTER JOIN nodes AS B  ON B.revision < A.revision  AND A.object_id = B.object_id  AND B.revision <= @revisionTo  WHERE A.revision <= @revisionFrom AND A.revision > @revisionTo  GROUP BY A.object_id ) as A INNER JOIN tessellations as B ON A.object_id = B.object_id AND B.revision = A.revision"));

            // Returns tessellations matching either the new or the old revision, chosen as in
            // _nodesToCompareSelector, so both sides of a comparison come back.
            _tessellationsToCompareSelector = new BimDatabaseAdapterCommand(connection, setup => setup
                .WithCommandParameter("@revisionFrom", DbType.String)
                .WithCommandParameter("@revisionTo", DbType.String)
                .WithCommandText(
                    @"SELECT D.id, D.object_id, D.revision, D.data FROM ( SELECT A.object_id as object_id,  A.revision as new_revision,  MAX(B.revision) as old_revision  FROM  (  SELECT object_id, MAX(revision) as revision   FROM nodes   WHERE revision <= @revisionTo AND revision > @revisionFrom   GROUP BY object_id ) as A  LEFT JOIN nodes as B  ON A.object_id = B.object_id  AND B.revision <= @revisionFrom  GROUP BY A.object_id ) AS C INNER JOIN tessellations as D ON C.object_id = D.object_id AND (new_revision = D.revision OR old_revision = D.revision)"));
        }

        #endregion constructors

        public IModelPartInfo ModelPartInfo { get; }

        #region public methods

        /// <summary>
        /// As an iterator, this borrows the command at the first MoveNext and holds it until
        /// enumeration ends or the enumerator is disposed. The sequence ends early, without error,
        /// once the connection is no longer open.
        /// </summary>
        public IEnumerable<IfcNode> GetAllNodes()
        {
            using (var command = _allNodesSelector.AcquireCommand())
                using (var reader = command.Command.ExecuteReader())
                    while (command.Command.Connection.State == ConnectionState.Open && reader.Read())
                        yield return ReadNode(reader);
        }

        public IEnumerable<Tessellation> GetAllTessellations()
        {
            using (var command = _allTessellationsSelector.AcquireCommand())
                using (var reader = command.Command.ExecuteReader())
                    while (command.Command.Connection.State == ConnectionState.Open && reader.Read())
                        yield return ReadTessellation(reader);
        }

        /// <summary>
        /// Returns null when this adapter is disposed, the connection is not open or no matching
        /// row exists.
        /// </summary>
        public Tessellation GetTessellation(Guid id, DateTime version)
        {
            using (var command = _singleTessellationSelector.AcquireCommand()
                .WithCommandValue("@revision", ConvertDateTime(version))
                .WithCommandValue("@id", id))
            using (var reader = command.Command.ExecuteReader())
                return CheckDisposed() || command.Command.Connection.State != ConnectionState.Open || !reader.Read() ? null : ReadTessellation(reader);
        }

        /// <summary>
        /// Returns an empty array whatever the database holds.
        /// </summary>
        public IEnumerable<NodeAttributes> GetAllAttributes()
        {
            return Array.Empty<NodeAttributes>();
        }

        /// <summary>
        /// The newest revision of each object.
        /// </summary>
        public IEnumerable<IfcNode> GetAllUniqueNodes()
        {
            // GroupBy reads every node row into memory on the first MoveNext before yielding
            // anything, so the whole table is loaded at once.
            return GetAllNodes().GroupBy(n => n.Guid).Select(g => g.OrderByDescending(n => n.Revision).First());
        }

        /// <summary>
        /// This storage format holds no separate attributes, so the map is always empty.
        /// </summary>
        public IReadOnlyDictionary<Guid, ElementPropertySet[]> GetAllUniqueAttributes()
        {
            return new Dictionary<Guid, ElementPropertySet[]>();
        }

        public IEnumerable<IfcNode> GetNodes(DateTime versionFrom, DateTime versionTo)
        {
            // Equal versions count as ascending. When versionFrom is later than versionTo, the
            // descending query is used, which returns each changed object's state as of versionTo.
            var selector = DateTime.Compare(versionFrom, versionTo) <= 0
                ? _nodesSelectorAscending
                : _nodesSelectorDescending;
            using (var command = selector.AcquireCommand()
                .WithCommandValue("@revisionFrom", ConvertDateTime(versionFrom))
                .WithCommandValue("@revisionTo", ConvertDateTime(versionTo)))
                using (var reader = command.Command.ExecuteReader())
                    while (command.Command.Connection.State == ConnectionState.Open && reader.Read())
                        yield return ReadNode(reader);
        }

        public IEnumerable<IfcNode> GetNodesToCompare(DateTime versionFrom, DateTime versionTo, Dictionary<Guid, Tessellation> contextTessellations)
        {
            using (var command = _nodesToCompareSelector.AcquireCommand()
                .WithCommandValue("@revisionFrom", ConvertDateTime(versionFrom))
                .WithCommandValue("@revisionTo", ConvertDateTime(versionTo)))
            using (var reader = command.Command.ExecuteReader())
                while (reader.Read())
                {
                    // Indexes follow the SELECT list of _nodesToCompareSelector. By column,
                    // oldAttributes reads new_data, oldPlacement reads new_revision,
                    // oldMeshProperties reads new_placement, newAttributes reads old_data,
                    // newPlacement reads old_revision and newMeshProperties reads old_placement;
                    // the placement columns are deserialized as mesh properties.
                    var id = reader.IsDBNull(0) ? Guid.Empty : reader.GetGuid(0);
                    var type = reader.IsDBNull(1) ? null : string.Intern(reader.GetString(1));
                    var newName = reader.IsDBNull(6) ? null : string.Intern(reader.GetString(6));
                    var oldAttributes = reader.IsDBNull(8) ? null : reader.GetString(8);
                    var oldPlacement = reader.IsDBNull(2) ? null : reader.GetString(2);
                    var oldMeshProperties = reader.IsDBNull(10) ? null : MeshPropertiesSerializer.Deserialize(reader.GetFieldValue<Byte[]>(10));
                    var oldName = reader.IsDBNull(7) ? null : string.Intern(reader.GetString(7));
                    var newAttributes = reader.IsDBNull(9) ? null : reader.GetString(9);
                    var newPlacement = reader.IsDBNull(3) ? null : reader.GetString(3);
                    var newMeshProperties = reader.IsDBNull(11) ? null : MeshPropertiesSerializer.Deserialize(reader.GetFieldValue<Byte[]>(11));


                    // A null new_name (column 6) means the newest row in the range has no name.
                    if (newName == null)
                    {
                        // There is nothing to report when new_data, old_name and old_data are all
                        // null: no data in range and no earlier row with a name or data.
                        if (oldAttributes == null && oldName == null && newAttributes == null)
                            continue; ;
                        // With new_data null, the node is reported Removed, carrying the earlier
                        // row's parent, name, data and mesh properties from columns 5, 7, 9 and
                        // 11. Otherwise it falls through to the checks below.
                        if (oldAttributes == null)
                        {
                            var ifcNode = new IfcNode
                            {
                                Guid = id,
                                ModelPartInfo = ModelPartInfo,
                                ParentGuid = reader.IsDBNull(5) ? Guid.Empty : reader.GetGuid(5),
                                Name = oldName,
                                Type = type,
                                OldAttributes = newAttributes,
                                MeshesProperties = newMeshProperties,
                                ObjectState = IfcNodeState.Removed
                            };
                            ifcNode.ThrowIfIfcNodeDataInvalid();
                            yield return ifcNode;
                            continue;
                        }
                    }

                    // Null old_name and old_data means no earlier row was joined, so the node is
                    // reported Added with the newer row's parent, name, data and mesh properties
                    // from columns 4, 6, 8 and 10.
                    if (oldName == null && newAttributes == null)
                    {
                        var ifcNode = new IfcNode
                        {
                            Guid = id,
                            ModelPartInfo = ModelPartInfo,
                            ParentGuid = reader.IsDBNull(4) ? Guid.Empty : reader.GetGuid(4),
                            Name = newName,
                            Type = type,
                            OldAttributes = oldAttributes,
                            ObjectState = IfcNodeState.Added,
                            MeshesProperties = oldMeshProperties,
                        };
                        ifcNode.ThrowIfIfcNodeDataInvalid();
                        yield return ifcNode;
                    }
                    else if(newPlacement != null && !newPlacement.Equals(oldPlacement))
                    {
                        // Gets the mesh properties from old_placement and new_placement together
                        // with the caller's tessellations. Only a true result yields a
                        // PlacementAndAttributesModified node with the newer row's values;
                        // otherwise the object is skipped.
                        if (IfcNodeChangeAnalyzer.CompareMeshProperties(newMeshProperties, oldMeshProperties, contextTessellations))
                        {
                            var ifcNode = new IfcNode
                            {
                                Guid = id,
                                ModelPartInfo = ModelPartInfo,
                                ParentGuid = reader.IsDBNull(4) ? Guid.Empty : reader.GetGuid(4),
                                Name = newName,
                                Type = type,
                                OldAttributes = oldAttributes,
                                MeshesProperties = oldMeshProperties,
                                ObjectState = IfcNodeState.PlacementAndAttributesModified,
                            };
                            ifcNode.ThrowIfIfcNodeDataInvalid();
                            yield return ifcNode;
                        }
                    }
                }
        }

        public IEnumerable<Tessellation> GetTessellations(DateTime versionFrom, DateTime versionTo)
        {
            // Uses the same ascending or descending choice as GetNodes, so the tessellations match
            // the node revisions GetNodes returns for the same arguments.
            var selector = DateTime.Compare(versionFrom, versionTo) <= 0
                ? _tessellationsSelectorAscending
                : _tessellationsSelectorDescending;
            using (var command = selector.AcquireCommand()
                .WithCommandValue("@revisionFrom", ConvertDateTime(versionFrom))
                .WithCommandValue("@revisionTo", ConvertDateTime(versionTo)))
                using (var reader = command.Command.ExecuteReader())
                    while (command.Command.Connection.State == ConnectionState.Open && reader.Read())
                        yield return ReadTessellation(reader);
        }

        public IEnumerable<Tessellation> GetTessellationsToCompare(DateTime versionFrom, DateTime versionTo)
        {
            using (var command = _tessellationsToCompareSelector.AcquireCommand()
                .WithCommandValue("@revisionFrom", ConvertDateTime(versionFrom))
                .WithCommandValue("@revisionTo", ConvertDateTime(versionTo)))
                using (var reader = command.Command.ExecuteReader())
                    while (command.Command.Connection.State == ConnectionState.Open && reader.Read())
                        yield return ReadTessellation(reader);
        }

        public ElementPropertySet[] GetNodeAttributes(Guid nodeId, DateTime version)
        {
            // Always returns an empty array, whatever nodeId and version are.
            return Array.Empty<ElementPropertySet>();
        }

        /// <summary>
        /// Returns null when the connection is not open or the object has no row at or before
        /// version.
        /// </summary>
        public IfcNode GetNode(Guid nodeId, DateTime version)
        {
            using (var command = _singleNodeSelector.AcquireCommand()
                .WithCommandValue("@revision", ConvertDateTime(version))
                .WithCommandValue("@id", nodeId))
            using (var reader = command.Command.ExecuteReader())
                return command.Command.Connection.State != ConnectionState.Open || !reader.Read() ? null : ReadNode(reader);
        }

        /// <summary>
        /// COUNT(*) comes back as a 64-bit integer, and Convert.ToInt32 narrows it; it throws
        /// OverflowException above int.MaxValue.
        /// </summary>
        public int GetNodesCount(DateTime versionFrom, DateTime versionTo)
        {
            using (var command = _nodesCountSelector.AcquireCommand()
                .WithCommandValue("@revisionFrom", ConvertDateTime(versionFrom))
                .WithCommandValue("@revisionTo", ConvertDateTime(versionTo)))
                return Convert.ToInt32(command.Command.ExecuteScalar());
        }

        /// <summary>
        /// Like GetAllNodes, the command is borrowed and its parameters are bound only when
        /// enumeration starts.
        /// </summary>
        public IEnumerable<IfcNode> GetNodeHistory(Guid nodeId, DateTime version, int latestTop = int.MaxValue)
        {
            using (var command = _nodeHistorySelector.AcquireCommand()
                .WithCommandValue("@revision", ConvertDateTime(version))
                .WithCommandValue("@id", nodeId)
                .WithCommandValue("@limit", latestTop))
                using (var reader = command.Command.ExecuteReader())
                    while (command.Command.Connection.State == ConnectionState.Open && reader.Read())
                        yield return ReadNode(reader);
        }


        /// <summary>
        /// A row with both name and type null is a removal, so ObjectState becomes Removed;
        /// otherwise it is Added. A null revision, which the descending query gives objects absent
        /// at versionTo, becomes DateTime.MinValue.
        /// </summary>
        private IfcNode ReadNode(SQLiteDataReader reader)
        {
            var ifcNode = new IfcNode
            {
                Guid = reader.IsDBNull(0) ? Guid.Empty : reader.GetGuid(0),
                Revision = reader.IsDBNull(1) ? DateTime.MinValue : ConvertVersion(reader.GetString(1)),
                ModelPartInfo = ModelPartInfo,
                ParentGuid = reader.IsDBNull(2) ? Guid.Empty : reader.GetGuid(2),
                Name = reader.IsDBNull(3) ? null : string.Intern(reader.GetString(3)),
                Type = reader.IsDBNull(4) ? null : string.Intern(reader.GetString(4)),
                OldAttributes = reader.IsDBNull(5) ? null : reader.GetString(5),
                ObjectState = reader.IsDBNull(3) && reader.IsDBNull(4) ? IfcNodeState.Removed : IfcNodeState.Added,
                MeshesProperties = reader.IsDBNull(6) ? null : MeshPropertiesSerializer.Deserialize(reader.GetFieldValue<Byte[]>(6))
            };
            ifcNode.ThrowIfIfcNodeDataInvalid();
            return ifcNode;
        }

        /// <summary>
        /// Expects all four columns to be non-null; no IsDBNull checks are made here.
        /// </summary>
        private Tessellation ReadTessellation(SQLiteDataReader reader)
        {
            return new Tessellation
            {
                Id = reader.GetGuid(0),
                NodeId = reader.GetGuid(1),
                Revision = ConvertVersion(reader.GetString(2)),
                ModelMesh = ModelMeshSerializer.Deserialize(reader.GetFieldValue<Byte[]>(3))
            };
        }
        #endregion public methods

        #region IDatabaseReaderAdapter helpers
        /// <summary>
        /// Parses text in the ConvertDateTime pattern and throws FormatException when the stored
        /// text does not match it.
        /// </summary>
        private DateTime ConvertVersion(string data)
        {
            return DateTime.ParseExact(data, "yyyyMMddHHmmssFFF", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes year, month, day, hour, minute, second and up to three fraction digits, with
        /// trailing zeros dropped by FFF. For example, 500 ms writes a single 5, and 0 ms writes no
        /// fraction digits.
        /// </summary>
        public object ConvertDateTime(DateTime dateTime)
        {
            return dateTime.ToString("yyyyMMddHHmmssFFF");
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// The connection passed to the constructor is neither closed nor disposed here. Commands
        /// still borrowed at this point dispose their SQLite commands on release, because each
        /// BimDatabaseAdapterCommand now refuses them back into its pool.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;

            _allNodesSelector.Dispose();
            _allTessellationsSelector.Dispose();
            _nodesSelectorAscending.Dispose();
            _nodesSelectorDescending.Dispose();
            _singleNodeSelector.Dispose();
            _nodesCountSelector.Dispose();
            _nodeHistorySelector.Dispose();
            _nodesToCompareSelector.Dispose();
            _tessellationsSelectorAscending.Dispose();
            _tessellationsSelectorDescending.Dispose();
            _tessellationsToCompareSelector.Dispose();
            _singleTessellationSelector.Dispose();
        }

        /// <summary>
        /// True once Dispose has run. GetTessellation uses it to return null.
        /// </summary>
        public bool CheckDisposed()
        {
            return _isDisposed;
        }
        #endregion
    }
}
