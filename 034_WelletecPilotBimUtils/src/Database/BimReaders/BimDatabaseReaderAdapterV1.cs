/*
 * Reads BIM model data from a SQLite store with nodes, attributes and tessellations tables, where
 * every row carries an object id and a revision stored as DateTime ticks. The constructor prepares
 * parameterized commands for the queries, and each public method acquires one, binds converted
 * revision bounds and ids, and maps rows through ReadNode or ReadTessellation, which stamp nodes
 * with the model part info. Most readers are lazy iterators, so the query runs on first
 * enumeration and stops early once Dispose sets the shared flag or the connection is no longer
 * open. Comparison methods pair each object's latest state inside a revision range with its state
 * before it to mark nodes added, removed or changed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.BimUtils.Serialization;
using Welletec.Pilot.BimUtils.Tools;

namespace Welletec.Pilot.BimUtils.Database.BimReaders
{
    /// <summary>
    /// Специальная версия, добавляет поле ModelPart проставляет его для каждого объекта
    /// </summary>
    public class BimDatabaseReaderAdapterV1 : IBimDatabaseReaderAdapter
    {
        /// <summary>
        /// Set by Dispose and polled by every read loop; volatile so a loop running on another
        /// thread sees the new value rather than a cached one.
        /// </summary>
        private volatile bool _isDisposed;

        /// <summary>
        /// The command fields are built once in the constructor and reused across calls; each call
        /// only binds fresh parameter values to the acquired command.
        /// </summary>
        private readonly BimDatabaseAdapterCommand _allNodesSelector;
        private readonly BimDatabaseAdapterCommand _allUniqueNodesSelector;
        private readonly BimDatabaseAdapterCommand _allTessellationsSelector;
        private readonly BimDatabaseAdapterCommand _allAttributesSelector;
        private readonly BimDatabaseAdapterCommand _allUniqueAttributesSelector;
        private readonly BimDatabaseAdapterCommand _nodesSelectorAscending;
        private readonly BimDatabaseAdapterCommand _nodesSelectorDescending;
        private readonly BimDatabaseAdapterCommand _singleNodeSelector;
        private readonly BimDatabaseAdapterCommand _nodesCountSelector;
        private readonly BimDatabaseAdapterCommand _nodesAttributesSelector;
        private readonly BimDatabaseAdapterCommand _nodeHistorySelector;
        private readonly BimDatabaseAdapterCommand _nodesToCompareSelector;
        private readonly BimDatabaseAdapterCommand _tessellationsSelectorAscending;
        private readonly BimDatabaseAdapterCommand _tessellationsSelectorDescending;
        private readonly BimDatabaseAdapterCommand _tessellationsToCompareSelector;
        private readonly BimDatabaseAdapterCommand _singleTessellationSelector;
        /// <summary>
        /// Not readonly because Dispose clears it; GetTessellation builds a fresh command from this
        /// field on each call.
        /// </summary>
        private SQLiteConnection _connection;

        /// <summary>
        /// Revisions are compared as ticks in SQL. The GROUP BY queries that select MAX(revision)
        /// alongside data rely on SQLite taking the bare data column from the row that holds the
        /// maximum, so each object yields its latest row within the filter.
        /// </summary>
        public BimDatabaseReaderAdapterV1(SQLiteConnection connection, IModelPartInfo modelPartInfo)
        {
            ModelPartInfo = modelPartInfo;
            _connection = connection;

            // ReadNode reads columns by position, so the nodes table must expose object_id,
            // revision and data in that order for SELECT * to map correctly.
            _allNodesSelector = new BimDatabaseAdapterCommand(connection, setup =>
                setup.WithCommandText("SELECT * FROM nodes "));

            _allUniqueNodesSelector = new BimDatabaseAdapterCommand(connection, setup =>
                setup.WithCommandText("SELECT object_id, MAX(revision) as revision, data FROM nodes GROUP BY object_id "));

            // ReadTessellation expects id, object_id, revision and data in that order from SELECT
            // *.
            _allTessellationsSelector = new BimDatabaseAdapterCommand(connection, setup =>
                setup.WithCommandText("SELECT * FROM tessellations "));

            // GetAllAttributes likewise reads object_id, revision and data by position.
            _allAttributesSelector = new BimDatabaseAdapterCommand(connection, setup =>
                setup.WithCommandText("SELECT * FROM attributes "));

            // One row per object, so GetAllUniqueAttributes can add to its dictionary without
            // meeting a duplicate key.
            _allUniqueAttributesSelector = new BimDatabaseAdapterCommand(connection, setup =>
                setup.WithCommandText("SELECT object_id, MAX(revision) as revision, data FROM attributes GROUP BY object_id"));

            // Takes the highest revision at or below @revision for one tessellation id.
            _singleTessellationSelector = new BimDatabaseAdapterCommand(connection, setup => setup
                .WithCommandParameter("@revision", DbType.Int64)
                .WithCommandParameter("@id", DbType.Guid)
                .WithCommandText("SELECT id, object_id, MAX(revision) as revision, data FROM tessellations WHERE revision <= @revision AND id = @id"));

            // Used when from is not later than to: the latest row of each object changed in the
            // half-open range (from, to]. Example: rows at revisions 5, 12 and 18 with from 10 and
            // to 20 give the row at 18; an object with only a row at 5 is left out.
            _nodesSelectorAscending = new BimDatabaseAdapterCommand(connection, setup => setup
                .WithCommandParameter("@revisionFrom", DbType.Int64)
                .WithCommandParameter("@revisionTo", DbType.Int64)
                .WithCommandText("SELECT object_id, MAX(revision) as revision, data FROM nodes WHERE revision <= @revisionTo AND revision > @revisionFrom GROUP BY object_id "));

            // Used when from is later than to, to roll back: for each object changed in (to,
            // from], B is its newest row at or before to. Example: rows 5, 12 and 18 with from 20
            // and to 10 give the row at 5; an object first written at 12 has no B, so revision and
            // data come back NULL and ReadNode marks it Removed.
            _nodesSelectorDescending = new BimDatabaseAdapterCommand(connection, setup => setup
                .WithCommandParameter("@revisionFrom", DbType.Int64)
                .WithCommandParameter("@revisionTo", DbType.Int64)
                .WithCommandText(
                    @"SELECT A.object_id as object_id, MAX(B.revision) as revision, B.data as data FROM nodes as A LEFT OUTER JOIN nodes AS B ON B.revision < A.revision AND A.object_id = B.object_id AND B.revision <= @revisionTo WHERE A.revision <= @revisionFrom AND A.revision > @revisionTo GROUP BY A.object_id"));

            // Latest row of one object at or before @revision.
            _singleNodeSelector = new BimDatabaseAdapterCommand(connection, setup =>
                setup.WithCommandParameter("@revision", DbType.Int64)
                    .WithCommandParameter("@object_id", DbType.Guid)
                    .WithCommandText("SELECT object_id, MAX(revision) as revision, data FROM nodes WHERE revision <= @revision AND object_id = @object_id GROUP BY object_id"));

            // Counts objects with at least one row in (from, to]; when from is later than to the
            // range is empty and the count is zero.
            _nodesCountSelector = new BimDatabaseAdapterCommand(connection, setup => setup
                .WithCommandParameter("@revisionFrom", DbType.Int64)
                .WithCommandParameter("@revisionTo", DbType.Int64)
                .WithCommandText("SELECT COUNT(*) as ctx FROM ( SELECT object_id, MAX(revision) as revision FROM nodes WHERE revision <= @revisionTo AND revision > @revisionFrom GROUP BY object_id ) "));

            // Without GROUP BY the aggregate always returns exactly one row, with NULL data when
            // the object has no attributes at or before @revision; GetNodeAttributes checks for
            // that NULL.
            _nodesAttributesSelector = new BimDatabaseAdapterCommand(connection, setup => setup
                .WithCommandParameter("@revision", DbType.Int64)
                .WithCommandParameter("@object_id", DbType.Guid)
                .WithCommandText("SELECT object_id, MAX(revision) as revision, data FROM attributes WHERE revision <= @revision AND object_id = @object_id"));

            // Rows at or after @revision, newest first, capped at @limit.
            _nodeHistorySelector = new BimDatabaseAdapterCommand(connection, setup => setup
                .WithCommandParameter("@revision", DbType.Int64)
                .WithCommandParameter("@object_id", DbType.Guid)
                .WithCommandParameter("@limit", DbType.Int32)
                .WithCommandText("SELECT object_id, revision, data FROM nodes WHERE revision >= @revision AND object_id = @object_id ORDER BY revision DESC LIMIT @limit"));

            // A is each object's latest row in (from, to]; B is the latest row of the same object at or
            // before from, or NULL if the object did not exist then. The NULLs drive the added,
            // removed or changed decision in GetNodesToCompare.
            _nodesToCompareSelector = new BimDatabaseAdapterCommand(connection, setup => setup
                .WithCommandParameter("@revisionFrom", DbType.Int64)
                .WithCommandParameter("@revisionTo", DbType.Int64)
                .WithCommandText(@"SELECT A.object_id as object_id, A.revision as new_revision, MAX(B.revision) as old_revision, A.data as new_data, B.data as old_data FROM (  SELECT object_id, MAX(revision) as revision, data  FROM nodes  WHERE revision <= @revisionTo AND revision > @revisionFrom  GROUP BY object_id ) as A LEFT JOIN nodes as B ON A.object_id = B.object_id AND B.revision <= @revisionFrom GROUP BY A.object_id"));

            // Tessellations written at the same revision as each object's latest node row in
            // (from, to], so the geometry matches what GetNodes returns for an ascending range.
            _tessellationsSelectorAscending = new BimDatabaseAdapterCommand(connection, setup => setup
                .WithCommandParameter("@revisionFrom", DbType.Int64)
                .WithCommandParameter("@revisionTo", DbType.Int64)
                .WithCommandText("SELECT B.id, B.object_id, B.revision,B.data FROM ( SELECT object_id,  MAX(revision) as revision  FROM nodes  WHERE revision <= @revisionTo AND revision > @revisionFrom  GROUP BY object_id) as A INNER JOIN tessellations as B ON A.object_id = B.object_id AND B.revision = A.revision"));

            // Rollback counterpart: tessellations at each object's newest node revision at or
            // before to; objects with no such revision get no tessellation because of the inner
            // join.
            _tessellationsSelectorDescending = new BimDatabaseAdapterCommand(connection, setup => setup
                .WithCommandParameter("@revisionFrom", DbType.Int64)
                .WithCommandParameter("@revisionTo", DbType.Int64)
                .WithCommandText(@"SELECT B.id, B.object_id, B.revision, B.data FROM (  SELECT A.object_id as object_id,  MAX(B.revision) as revision  FROM nodes as A  LEFT OUTER JOIN nodes AS B  ON B.revision < A.revision  AND A.object_id = B.object_id  AND B.revision <= @revisionTo  WHERE A.revision <= @revisionFrom AND A.revision > @revisionTo  GROUP BY A.object_id ) as A INNER JOIN tessellations as B ON A.object_id = B.object_id AND B.revision = A.revision"));

            // Same pairing as the node comparison query, then joins tessellations at either the
            // new or the old revision, so both geometries of a changed object are returned; an
            // added object contributes only its new revision, since old_revision is NULL.
            _tessellationsToCompareSelector = new BimDatabaseAdapterCommand(connection, setup => setup
                .WithCommandParameter("@revisionFrom", DbType.Int64)
                .WithCommandParameter("@revisionTo", DbType.Int64)
                .WithCommandText(@"SELECT D.id, D.object_id, D.revision, D.data FROM ( SELECT A.object_id as object_id,  A.revision as new_revision,  MAX(B.revision) as old_revision  FROM  (  SELECT object_id, MAX(revision) as revision   FROM nodes   WHERE revision <= @revisionTo AND revision > @revisionFrom   GROUP BY object_id ) as A  LEFT JOIN nodes as B  ON A.object_id = B.object_id  AND B.revision <= @revisionFrom  GROUP BY A.object_id ) AS C INNER JOIN tessellations as D ON C.object_id = D.object_id AND (new_revision = D.revision OR old_revision = D.revision)"));
        }

        /// <summary>
        /// Attached to every node read here through WithModelPartInfo.
        /// </summary>
        public IModelPartInfo ModelPartInfo { get; }

        /// <summary>
        /// Lazy: the command and reader are opened on the first MoveNext and released when
        /// enumeration finishes or the enumerator is disposed. Returns every stored row, so an
        /// object appears once per revision.
        /// </summary>
        public IEnumerable<IfcNode> GetAllNodes()
        {
            using (var command = _allNodesSelector.AcquireCommand())
            using (var reader = command.Command.ExecuteReader())
            {
                // Checked before the loop and again for each row, so a Dispose or a closed
                // connection mid-enumeration ends the sequence quietly instead of reading further.
                if (CheckDisposed() || command.Command.Connection.State != ConnectionState.Open) yield break;
                while (!CheckDisposed() && reader.Read())
                {
                    if (CheckDisposed() || command.Command.Connection.State != ConnectionState.Open) yield break;
                    yield return ReadNode(reader);
                }
            }
        }

        /// <summary>
        /// Same loop as GetAllNodes but one node per object, at its latest revision.
        /// </summary>
        public IEnumerable<IfcNode> GetAllUniqueNodes()
        {
            using (var command = _allUniqueNodesSelector.AcquireCommand())
            using (var reader = command.Command.ExecuteReader())
            {
                if (CheckDisposed() || command.Command.Connection.State != ConnectionState.Open) yield break;
                while (!CheckDisposed() && reader.Read())
                {
                    if (CheckDisposed() || command.Command.Connection.State != ConnectionState.Open) yield break;
                    yield return ReadNode(reader);
                }
            }
        }

        /// <summary>
        /// Every tessellation row, all revisions included.
        /// </summary>
        public IEnumerable<Tessellation> GetAllTessellations()
        {
            using (var command = _allTessellationsSelector.AcquireCommand())
            using (var reader = command.Command.ExecuteReader())
            {
                if (CheckDisposed() || command.Command.Connection.State != ConnectionState.Open) yield break;
                while (!CheckDisposed() && reader.Read())
                {
                    if (CheckDisposed() || command.Command.Connection.State != ConnectionState.Open) yield break;
                    yield return ReadTessellation(reader);
                }
            }
        }

        /// <summary>
        /// Yields one entry per attributes row and keeps its revision, so callers can tell versions
        /// apart.
        /// </summary>
        public IEnumerable<NodeAttributes> GetAllAttributes()
        {
            using (var command = _allAttributesSelector.AcquireCommand())
            using (var reader = command.Command.ExecuteReader())
            {
                if (CheckDisposed() || command.Command.Connection.State != ConnectionState.Open) yield break;
                while (!CheckDisposed() && reader.Read())
                {
                    if (CheckDisposed() || command.Command.Connection.State != ConnectionState.Open) yield break;
                    var nodeId = reader.GetGuid(0);
                    var revision = reader.GetInt64(1);
                    // The data column holds a serialized ElementPropertySet array.
                    var propertySet = reader.GetFieldValue<byte[]>(2).Deserialize<ElementPropertySet[]>();
                    yield return new NodeAttributes(nodeId, ConvertVersion(revision), propertySet);
                }
            }
        }

        /// <summary>
        /// Not lazy: reads all rows into the dictionary before returning, keyed by object id with
        /// each object's latest property sets.
        /// </summary>
        public IReadOnlyDictionary<Guid, ElementPropertySet[]> GetAllUniqueAttributes()
        {
            using (var command = _allUniqueAttributesSelector.AcquireCommand())
            using (var reader = command.Command.ExecuteReader())
            {
                var uniqueAttributes = new Dictionary<Guid, ElementPropertySet[]>();

                // After Dispose or on a closed connection, returns what was collected so far,
                // possibly empty, instead of throwing.
                if (CheckDisposed() || command.Command.Connection.State != ConnectionState.Open) return uniqueAttributes;
                while (!CheckDisposed() && reader.Read())
                {
                    if (CheckDisposed() || command.Command.Connection.State != ConnectionState.Open) return uniqueAttributes;
                    var nodeId = reader.GetGuid(0);
                    var propertySet = reader.GetFieldValue<byte[]>(2).Deserialize<ElementPropertySet[]>();
                    uniqueAttributes.Add(nodeId, propertySet);
                }
                return uniqueAttributes;
            }
        }

        /// <summary>
        /// Picks the query by direction: forward ranges return each changed object's newest state
        /// up to versionTo, reversed ranges return its state as of versionTo, with Removed nodes
        /// for objects that did not exist then. Equal versions take the ascending query and yield
        /// nothing, since (v, v] is empty.
        /// </summary>
        public IEnumerable<IfcNode> GetNodes(DateTime versionFrom, DateTime versionTo)
        {
            var command = DateTime.Compare(versionFrom, versionTo) <= 0 ? _nodesSelectorAscending : _nodesSelectorDescending;

            using (var queuedCommand = command.AcquireCommand()
                .WithCommandValue("@revisionFrom", ConvertDateTime(versionFrom))
                .WithCommandValue("@revisionTo", ConvertDateTime(versionTo)))
            using (var reader = queuedCommand.Command.ExecuteReader())
            {
                if (CheckDisposed() || queuedCommand.Command.Connection.State != ConnectionState.Open) yield break;
                while (!CheckDisposed() && reader.Read())
                {
                    if (CheckDisposed() || queuedCommand.Command.Connection.State != ConnectionState.Open) yield break;
                    yield return ReadNode(reader);
                }
            }
        }

        /// <summary>
        /// Classifies each object changed in (versionFrom, versionTo] by comparing its latest row
        /// there with its latest row at or before versionFrom. A NULL data column is treated as an
        /// absent object, as in ReadNode. contextTessellations is passed to IfcNodeChangeAnalyzer
        /// as given.
        /// </summary>
        public IEnumerable<IfcNode> GetNodesToCompare(DateTime versionFrom, DateTime versionTo, Dictionary<Guid, Tessellation> contextTessellations)
        {
            using (var queuedCommand = _nodesToCompareSelector.AcquireCommand()
                .WithCommandValue("@revisionFrom", ConvertDateTime(versionFrom))
                .WithCommandValue("@revisionTo", ConvertDateTime(versionTo)))
            using (var reader = queuedCommand.Command.ExecuteReader())
            {
                while (!CheckDisposed() && reader.Read())
                {
                    // Columns are object_id, new_revision, old_revision, new_data and old_data;
                    // NULLs become Guid.Empty, DateTime.MinValue or a null node.
                    var nodeId = reader.IsDBNull(0) ? Guid.Empty : reader.GetGuid(0);
                    var newRevision = reader.IsDBNull(1) ? DateTime.MinValue : ConvertVersion(reader.GetInt64(1));
                    var newNode = reader.IsDBNull(3) ? null : reader.GetFieldValue<byte[]>(3).Deserialize<IfcNode>();
                    DataObjectExtensions.ThrowIfIfcNodeDataInvalid(newNode);
                    var oldRevision = reader.IsDBNull(2) ? DateTime.MinValue : ConvertVersion(reader.GetInt64(2));
                    var oldNode = reader.IsDBNull(4) ? null : reader.GetFieldValue<byte[]>(4).Deserialize<IfcNode>();
                    DataObjectExtensions.ThrowIfIfcNodeDataInvalid(oldNode);

                    // A null newNode means the latest row in range has NULL data; the object is
                    // reported Removed using its old state, and skipped when it had no old state
                    // either.
                    if (newNode == null) // old two options (or old not exists - strange case).
                    {
                        if (oldNode != null)
                            yield return oldNode.WithId(nodeId).WithModelPartInfo(ModelPartInfo).WithObjectState(IfcNodeState.Removed);
                    }
                    else if (oldNode == null) // new = added
                        yield return newNode.WithId(nodeId).WithModelPartInfo(ModelPartInfo).WithObjectState(IfcNodeState.Added);
                    else if (oldRevision != DateTime.MinValue && oldRevision != newRevision)
                    {
                        // Reached only when both states exist at different revisions; attributes
                        // for each revision are loaded through GetNodeAttributes with further
                        // queries on the same connection while this reader stays open.
                        newNode.Attributes = GetNodeAttributes(nodeId, newRevision);
                        oldNode.Attributes = GetNodeAttributes(nodeId, oldRevision);
                        // The analyzer's result becomes the state of the returned node, which is
                        // always the new one.
                        var state = IfcNodeChangeAnalyzer.Compare(newNode, oldNode, contextTessellations);
                        yield return newNode.WithId(nodeId).WithModelPartInfo(ModelPartInfo).WithObjectState(state);
                    }
                }
            }
        }

        /// <summary>
        /// Same direction choice as GetNodes, so the tessellations returned match the node states
        /// GetNodes gives for the same bounds.
        /// </summary>
        public IEnumerable<Tessellation> GetTessellations(DateTime versionFrom, DateTime versionTo)
        {
            var command = DateTime.Compare(versionFrom, versionTo) <= 0 ? _tessellationsSelectorAscending : _tessellationsSelectorDescending;

            using (var queuedCommand = command.AcquireCommand()
                .WithCommandValue("@revisionFrom", ConvertDateTime(versionFrom))
                .WithCommandValue("@revisionTo", ConvertDateTime(versionTo)))
            using (var reader = queuedCommand.Command.ExecuteReader())
            {
                if (CheckDisposed() || queuedCommand.Command.Connection.State != ConnectionState.Open) yield break;
                while (!CheckDisposed() && reader.Read())
                {
                    if (CheckDisposed() || queuedCommand.Command.Connection.State != ConnectionState.Open) yield break;
                    yield return ReadTessellation(reader);
                }
            }
        }

        /// <summary>
        /// Returns tessellations for both sides of each comparison pair. There is no direction
        /// switch, so with versionFrom later than versionTo the range is empty and nothing is
        /// returned.
        /// </summary>
        public IEnumerable<Tessellation> GetTessellationsToCompare(DateTime versionFrom, DateTime versionTo)
        {
            using (var queuedCommand = _tessellationsToCompareSelector.AcquireCommand()
                .WithCommandValue("@revisionFrom", ConvertDateTime(versionFrom))
                .WithCommandValue("@revisionTo", ConvertDateTime(versionTo)))
            using (var reader = queuedCommand.Command.ExecuteReader())
            {
                if (CheckDisposed() || queuedCommand.Command.Connection.State != ConnectionState.Open) yield break;
                while (!CheckDisposed() && reader.Read())
                {
                    if (CheckDisposed() || queuedCommand.Command.Connection.State != ConnectionState.Open) yield break;
                    yield return ReadTessellation(reader);
                }
            }
        }

        /// <summary>
        /// Builds a command for this call only and disposes it on return; the query picks the
        /// highest revision at or before version for this tessellation id.
        /// </summary>
        public Tessellation GetTessellation(Guid id, DateTime version)
        {
            using (var command = new BimDatabaseAdapterCommand(_connection, setup => setup
                .WithCommandParameter("@revision", DbType.Int64)
                .WithCommandParameter("@id", DbType.Guid)
                .WithCommandText("SELECT id, object_id, MAX(revision) as revision, data FROM tessellations WHERE revision <= @revision AND id = @id")))
            using (var queuedCommand = command.AcquireCommand()
                .WithCommandValue("@revision", ConvertDateTime(version))
                .WithCommandValue("@id", id))
            using (var reader = queuedCommand.Command.ExecuteReader())
            {
                // Returns null after Dispose, on a closed connection, or when the reader has no
                // row.
                return CheckDisposed() || queuedCommand.Command.Connection.State != ConnectionState.Open || !reader.Read() ? null : ReadTessellation(reader);
            }
        }

        /// <summary>
        /// Called by GetNodesToCompare for both sides of a changed object.
        /// </summary>
        public ElementPropertySet[] GetNodeAttributes(Guid nodeId, DateTime version)
        {
            using (var queuedCommand = _nodesAttributesSelector.AcquireCommand()
                .WithCommandValue("@revision", ConvertDateTime(version))
                .WithCommandValue("@object_id", nodeId))
            using (var reader = queuedCommand.Command.ExecuteReader())
            {
                // Returns an empty array, never null, when nothing can be read, so callers can
                // assign the result straight to Attributes.
                if (CheckDisposed() || queuedCommand.Command.Connection.State != ConnectionState.Open || !reader.Read()) return Array.Empty<ElementPropertySet>();
                return reader.IsDBNull(2) ? Array.Empty<ElementPropertySet>()
                    : reader.GetFieldValue<byte[]>(2).Deserialize<ElementPropertySet[]>();
            }
        }

        /// <summary>
        /// Returns the object's state at version, meaning its newest row at or before it, marked
        /// Removed when that row has NULL data.
        /// </summary>
        public IfcNode GetNode(Guid nodeId, DateTime version)
        {
            using (var queuedCommand = _singleNodeSelector.AcquireCommand()
                .WithCommandValue("@revision", ConvertDateTime(version))
                .WithCommandValue("@object_id", nodeId))
            using (var reader = queuedCommand.Command.ExecuteReader())
            {
                // GROUP BY gives no row for an object with no revision at or before the version,
                // so that case yields null.
                return CheckDisposed() || queuedCommand.Command.Connection.State != ConnectionState.Open || !reader.Read() ? null : ReadNode(reader);
            }
        }

        /// <summary>
        /// Runs at once through ExecuteScalar and does not consult the disposed flag; the COUNT
        /// result is a 64-bit integer, and Convert.ToInt32 throws OverflowException above
        /// int.MaxValue.
        /// </summary>
        public int GetNodesCount(DateTime versionFrom, DateTime versionTo)
        {
            using (var queuedCommand = _nodesCountSelector.AcquireCommand()
                .WithCommandValue("@revisionFrom", ConvertDateTime(versionFrom))
                .WithCommandValue("@revisionTo", ConvertDateTime(versionTo)))
            {
                return Convert.ToInt32(queuedCommand.Command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Lists the object's rows at or after version, newest first; the default limit returns
        /// them all. Example: rows at 5, 12 and 18 with version 10 and latestTop 1 give only the
        /// row at 18.
        /// </summary>
        public IEnumerable<IfcNode> GetNodeHistory(Guid nodeId, DateTime version, int latestTop = int.MaxValue)
        {
            using (var command = _nodeHistorySelector.AcquireCommand()
                .WithCommandValue("@revision", ConvertDateTime(version))
                .WithCommandValue("@object_id", nodeId)
                .WithCommandValue("@limit", latestTop))
            using (var reader = command.Command.ExecuteReader())
            {
                if (CheckDisposed() || command.Command.Connection.State != ConnectionState.Open) yield break;
                while (!CheckDisposed() && reader.Read())
                {
                    if (CheckDisposed() || command.Command.Connection.State != ConnectionState.Open) yield break;
                    yield return ReadNode(reader);
                }
            }
        }

        /// <summary>
        /// Expects object_id, revision and data at positions 0 to 2. A NULL data column gives an
        /// empty node marked Removed, otherwise the node is marked Regular; a NULL id or revision
        /// maps to Guid.Empty or DateTime.MinValue.
        /// </summary>
        private IfcNode ReadNode(SQLiteDataReader reader)
        {
            var nodeId = reader.IsDBNull(0) ? Guid.Empty : reader.GetGuid(0);
            var isNodeExists = !reader.IsDBNull(2);
            var node = isNodeExists ? reader.GetFieldValue<byte[]>(2).Deserialize<IfcNode>() : new IfcNode();
            // Validation runs on the empty placeholder node too.
            DataObjectExtensions.ThrowIfIfcNodeDataInvalid(node);
            var nodeState = isNodeExists ? IfcNodeState.Regular : IfcNodeState.Removed;
            var revision = reader.IsDBNull(1) ? DateTime.MinValue : ConvertVersion(reader.GetInt64(1));
            return node.WithId(nodeId).WithModelPartInfo(ModelPartInfo).WithObjectState(nodeState).WithRevision(revision);
        }

        /// <summary>
        /// Reads id, object_id, revision and data by position. Unlike ReadNode it makes no NULL
        /// checks, so every column must hold a value.
        /// </summary>
        private Tessellation ReadTessellation(SQLiteDataReader reader)
        {
            var tessellation = new Tessellation
            {
                Id = reader.GetGuid(0),
                NodeId = reader.GetGuid(1),
                Revision = ConvertVersion(reader.GetInt64(2)),
                ModelMesh = reader.GetFieldValue<byte[]>(3).Deserialize<ModelMesh>()
            };
            return tessellation;
        }

        /// <summary>
        /// Revisions are stored as ticks, and the rebuilt DateTime has DateTimeKind.Unspecified
        /// whatever kind was written. Example: 0 ticks give DateTime.MinValue.
        /// </summary>
        private DateTime ConvertVersion(long ticks) => new DateTime(ticks);

        /// <summary>
        /// Returns the ticks boxed as object for WithCommandValue; values of different DateTimeKind
        /// with equal ticks bind identically.
        /// </summary>
        public object ConvertDateTime(DateTime dateTime) => dateTime.Ticks;

        #region IDisposable
        /// <summary>
        /// Sets the flag first so running enumerations stop at their next check, then drops the
        /// connection reference and disposes each prepared command field; the connection itself is
        /// not closed here.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            _connection = null;

            _allNodesSelector.Dispose();
            _allUniqueNodesSelector.Dispose();
            _allTessellationsSelector.Dispose();
            _allAttributesSelector.Dispose();
            _nodesSelectorAscending.Dispose();
            _nodesSelectorDescending.Dispose();
            _singleNodeSelector.Dispose();
            _nodesCountSelector.Dispose();
            _nodesAttributesSelector.Dispose();
            _allUniqueAttributesSelector.Dispose();
            _nodeHistorySelector.Dispose();
            _nodesToCompareSelector.Dispose();
            _tessellationsSelectorAscending.Dispose();
            _tessellationsSelectorDescending.Dispose();
            _tessellationsToCompareSelector.Dispose();
            _singleTessellationSelector.Dispose();
        }

        /// <summary>
        /// Polled by the reader methods; nothing resets the flag, so once true it stays true.
        /// </summary>
        public bool CheckDisposed()
        {
            return _isDisposed;
        }
        #endregion
    }
}
