/*
 * Writes nodes, attributes and tessellations into a model part SQLite database, and can also merge
 * another database file into it and rebuild its indexes. The constructor builds each parameterized
 * command once against the given connection. Each public method acquires one of these commands,
 * binds values, executes it and disposes the acquired wrapper. Revisions are stored as DateTime
 * ticks in Int64 parameters, and payloads are serialized with BimProtoSerializer into Binary
 * parameters. The caller keeps ownership of the connection: Dispose releases the commands but only
 * drops the reference to the connection.
 */
using System;
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.BimUtils.Database.BimReaders;
using Welletec.Pilot.BimUtils.Tools;

namespace Welletec.Pilot.BimUtils.Database.BimWriters
{
    public class BimDatabaseWriterAdapter : IBimDatabaseWriterAdapter
    {
        /// <summary>
        /// These commands are built once in the constructor and reused. Each call takes a wrapper
        /// through AcquireCommand and disposes it at the end of a using block.
        /// </summary>
        private readonly BimDatabaseAdapterCommand _nodeUpdaterCommand;
        private readonly BimDatabaseAdapterCommand _tessellationsUpdaterCommand;
        private readonly BimDatabaseAdapterCommand _attributesUpdaterCommand;
        private readonly BimDatabaseAdapterCommand _versionSelectorCommand;
        private readonly BimDatabaseAdapterCommand _databaseMergerCommand;
        private readonly BimDatabaseAdapterCommand _databaseIndexUpdaterCommand;
        private readonly BimDatabaseAdapterCommand _updateTessCommand;
        private readonly BimDatabaseAdapterCommand _updateNodeCommand;
        private readonly BimDatabaseAdapterCommand _updateNodeAttrCommand;
        private SQLiteConnection _connection;
        

        public BimDatabaseWriterAdapter(SQLiteConnection connection)
        {
            _connection = connection;
            // REPLACE removes any existing row that clashes on a unique key and then inserts the
            // new row, so writing the same key again overwrites the old row instead of failing.
            _nodeUpdaterCommand = new BimDatabaseAdapterCommand(connection, setup =>
                setup.WithCommandParameter("@object_id", DbType.Guid)
                    .WithCommandParameter("@revision", DbType.Int64)
                    .WithCommandParameter("@data", DbType.Binary)
                    .WithCommandText("REPLACE INTO [nodes] (object_id, revision, data) VALUES (@object_id, @revision, @data);"));

            _tessellationsUpdaterCommand = new BimDatabaseAdapterCommand(connection, setup =>
                setup.WithCommandParameter("@id", DbType.Guid)
                    .WithCommandParameter("@object_id", DbType.Guid)
                    .WithCommandParameter("@revision", DbType.Int64)
                    .WithCommandParameter("@data", DbType.Binary)
                    .WithCommandText("REPLACE INTO [tessellations] (id, object_id, revision, data) VALUES (@id, @object_id, @revision, @data);"));

            _attributesUpdaterCommand = new BimDatabaseAdapterCommand(connection, setup =>
                setup.WithCommandParameter("@object_id", DbType.Guid)
                    .WithCommandParameter("@revision", DbType.Int64)
                    .WithCommandParameter("@data", DbType.Binary)
                    .WithCommandText("REPLACE INTO [attributes] (object_id, revision, data) VALUES (@object_id, @revision, @data);"));

            // When the nodes table is empty, MAX returns one row holding NULL, and
            // GetLatestNodeVersion turns that into DateTime.MinValue.
            _versionSelectorCommand = new BimDatabaseAdapterCommand(connection, setup => 
                setup.WithCommandText("SELECT MAX(revision) as revision FROM nodes "));

            // Attaches the file at @path as toMerge, copies its nodes, attributes and
            // tessellations in one transaction, and then detaches it. INSERT OR REPLACE lets rows
            // from the merged file overwrite rows with the same keys. SELECT * needs each table to
            // have the same columns in the same order in both files.
            _databaseMergerCommand = new BimDatabaseAdapterCommand(connection, setup =>
                setup.WithCommandParameter("@path", DbType.String)
                    .WithCommandText(
                        $"attach @path as toMerge; " +
                        $"BEGIN; " +
                        $"insert or replace into nodes select * from toMerge.nodes; " +
                        $"insert or replace into attributes select * from toMerge.attributes; " +
                        $"insert or replace into tessellations select * from toMerge.tessellations; " +
                        $"COMMIT; " +
                        $"detach toMerge;"));

            // Drops the three indexes by name if they exist and recreates them in one transaction,
            // so calling this again rebuilds them instead of failing on names that already exist.
            _databaseIndexUpdaterCommand = new BimDatabaseAdapterCommand(connection, setup =>
                setup.WithCommandText($"BEGIN; " +
                                      $"DROP INDEX IF EXISTS [1]; " +
                                      $"DROP INDEX IF EXISTS [2]; " +
                                      $"DROP INDEX IF EXISTS [3]; " +
                                      $"CREATE INDEX [1] ON [tessellations]([object_id]); " +
                                      $"CREATE INDEX [2] ON [tessellations]([object_id], [revision]); " +
                                      $"CREATE INDEX [3] ON [nodes]([object_id], [revision]); " +
                                      $"COMMIT; "));

            _updateTessCommand = new BimDatabaseAdapterCommand(_connection, setup =>
                setup.WithCommandParameter("@id", DbType.Guid)
                    .WithCommandParameter("@object_id", DbType.Guid)
                    .WithCommandParameter("@revision", DbType.Int64)
                    .WithCommandParameter("@data", DbType.Binary)
                    .WithCommandText("REPLACE INTO [tessellations] (id, object_id, revision, data) VALUES (@id, @object_id, @revision, @data);"));

            _updateNodeCommand = new BimDatabaseAdapterCommand(_connection, setup =>
                setup.WithCommandParameter("@object_id", DbType.Guid)
                    .WithCommandParameter("@revision", DbType.Int64)
                    .WithCommandParameter("@data", DbType.Binary)
                    .WithCommandText("REPLACE INTO [nodes] (object_id, revision, data) VALUES (@object_id, @revision, @data);"));

            _updateNodeAttrCommand = new BimDatabaseAdapterCommand(_connection, setup =>
                setup.WithCommandParameter("@object_id", DbType.Guid)
                    .WithCommandParameter("@revision", DbType.Int64)
                    .WithCommandParameter("@data", DbType.Binary)
                    .WithCommandText("REPLACE INTO [attributes] (object_id, revision, data) VALUES (@object_id, @revision, @data);"));
        }

        /// <summary>
        /// Revisions are stored as Ticks, in 100 ns units counted from 0001-01-01, so
        /// DateTime.MinValue becomes 0. Kind is not stored, so a value read back with new
        /// DateTime(ticks) has Kind Unspecified.
        /// </summary>
        private long ConvertDateTime(DateTime dateTime)
        {
            return dateTime.Ticks;
        }

        /// <summary>
        /// Stores the node, serialized with BimProtoSerializer, under nodeId and the ticks of
        /// version. ThrowIfIfcNodeDataInvalid runs on the node before the command is acquired.
        /// </summary>
        public void UpdateNode(Guid nodeId, DateTime version, IfcNode node)
        {
            node.ThrowIfIfcNodeDataInvalid();
            using (var command = _updateNodeCommand.AcquireCommand()
                .WithCommandValue("@object_id", nodeId)
                .WithCommandValue("@revision", ConvertDateTime(version))
                .WithCommandValue("@data", node == null ? null : Serialization.BimProtoSerializer.Serialize(node)))
                command.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Stores the whole property set array as one serialized blob under the node id and the
        /// ticks of the revision.
        /// </summary>
        public void UpdateNodeAttributes(Guid id, DateTime version, ElementPropertySet[] data)
        {
            using (var command = _updateNodeAttrCommand.AcquireCommand()
                .WithCommandValue("@object_id", id)
                .WithCommandValue("@revision", ConvertDateTime(version))
                .WithCommandValue("@data", Serialization.BimProtoSerializer.Serialize(data)))
                command.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Stores one mesh under its own tessellation id, linked to its owning object by objectId
        /// and to its revision by the ticks of revision.
        /// </summary>
        public void UpdateTessellation(Guid tessellationId, Guid objectId, DateTime revision, ModelMesh data)
        {

            using (var command = _updateTessCommand.AcquireCommand()
                        .WithCommandValue("@id", tessellationId)
                        .WithCommandValue("@object_id", objectId)
                        .WithCommandValue("@revision", ConvertDateTime(revision))
                        .WithCommandValue("@data", Serialization.BimProtoSerializer.Serialize(data)))
                command.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// The path is bound as a parameter, not spliced into the SQL text.
        /// </summary>
        public void Merge(string path)
        {
            using (var command = _databaseMergerCommand.AcquireCommand().WithCommandValue("@path", path))
                command.Command.ExecuteNonQuery();
        }

        public void CreateIndexes()
        {
            using (var command = _databaseIndexUpdaterCommand.AcquireCommand())
                command.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the highest stored node revision converted back from ticks. It returns
        /// DateTime.MinValue when no row comes back or when the maximum is NULL.
        /// </summary>
        public DateTime GetLatestNodeVersion()
        {
            using (var command = _versionSelectorCommand.AcquireCommand())
            using (var reader = command.Command.ExecuteReader())
            {
                if (!reader.Read())
                    return DateTime.MinValue;

                return reader.IsDBNull(0) ? DateTime.MinValue : new DateTime(reader.GetInt64(0));
            }
        }

        /// <summary>
        /// Disposes all nine commands. The connection is not disposed here, only dereferenced, so
        /// whoever opened it must close it.
        /// </summary>
        public void Dispose()
        {
            _nodeUpdaterCommand.Dispose();
            _tessellationsUpdaterCommand.Dispose();
            _attributesUpdaterCommand.Dispose();
            _versionSelectorCommand.Dispose();
            _databaseMergerCommand.Dispose();
            _databaseIndexUpdaterCommand.Dispose();
            _updateTessCommand.Dispose();
            _updateNodeCommand.Dispose();
            _updateNodeAttrCommand.Dispose();
            _connection = null;
        }
    }
}
