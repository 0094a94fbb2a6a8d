/*
 * Reads nodes, attribute sets and tessellated meshes from one model part's SQLite file. Each row's
 * data column holds a blob that BimProtoSerializer turns into the matching object. The database is
 * copied locally and opened read-only on the first query, through ModelPartDatabaseManager.
 * Dispose releases that copy. Single-row lookups reuse cached parameterized commands. The full
 * node scan builds a new command each time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.Bim.DataProvider.Data.Interfaces;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Serialization;
using Welletec.Pilot.BimUtils.Tools;
using Welletec.Pilot.BimUtils.Database;


namespace Welletec.Pilot.Bim.DataProvider
{
    internal class ModelPartDatabaseReader : IDisposable
    {
        private readonly IDataFileProvider _fileProvider;
        private readonly IDataFile _file;
        /// <summary>
        /// Built on first use and then reused; each is bound to the one connection.
        /// </summary>
        private SQLiteCommand _selectNodeCommand;
        private SQLiteCommand _selectAttributesCommand;
        private SQLiteCommand _selectModelMeshCommand;
        /// <summary>
        /// One parameter object shared by all three cached commands.
        /// </summary>
        private SQLiteParameter _idParameter;
        private SQLiteConnection _connection;

        public ModelPartDatabaseReader(IDataFileProvider fileProvider, IDataFile file)
        {
            _fileProvider = fileProvider;
            _file = file;
        }

        /// <summary>
        /// Opening the connection is lazy and registers one usage with the manager. A reader that
        /// never queries never copies the file, and Dispose relies on that.
        /// </summary>
        private SQLiteConnection Connection => _connection ?? (_connection = GetConnection(ModelPartDatabaseManager.CreateDatabase(_fileProvider, _file)));

        /// <summary>
        /// Deferred iterator: the query runs only when enumeration starts, and the data reader
        /// stays open until enumeration ends or the enumerator is disposed.
        /// </summary>
        public IEnumerable<(Guid? id, IfcNode node)> LoadNodes()
        {
            using (var reader = GetSelectAllNodesCommand().ExecuteReader())
            {
                while (reader.Read())
                {
                    yield return GetNode(reader);
                }
            }
        }

        /// <summary>
        /// Returns (null, null) when no node row has this object_id; only the first matching row is
        /// read.
        /// </summary>
        public (Guid? id, IfcNode node) LoadNode(Guid id)
        {
            using (var reader = GetSelectNodeCommand(id).ExecuteReader())
            {
                if (!reader.Read())
                {
                    return (null, null);
                }

                return GetNode(reader);
            }
        }

        /// <summary>
        /// Null, not an empty array, means no attributes row exists for the id.
        /// </summary>
        public ElementPropertySet[] LoadAttributes(Guid id)
        {
            using (var reader = GetSelectAttributesCommand(id).ExecuteReader())
            {
                if (!reader.Read())
                {
                    return null;
                }

                return GetAttributes(reader);
            }
        }

        public ModelMesh LoadModelMesh(Guid id)
        {
            using (var reader = GetSelectModelMeshCommand(id).ExecuteReader())
            {
                if (!reader.Read())
                {
                    return null;
                }

                return GetModelMesh(reader);
            }
        }

        /// <summary>
        /// One pass over all node rows. Rows whose blob deserializes to null are collected in
        /// nodeIds, and the others in ids. Each id is grouped under its parent. A non-root node
        /// with an empty parent goes under a key made fresh per call. A root node with an empty
        /// parent goes under Guid.Empty. For example, a root R and an orphan O give {Empty: [R],
        /// temp: [O]}.
        /// </summary>
        public ModelPartVersionStorageCache GetCache()
        {
            var ids = new HashSet<Guid>();
            var nodeIds = new HashSet<Guid>();
            var childrenByParent = new Dictionary<Guid, List<Guid>>();
            var tempParentId = Guid.NewGuid();
            using (var command = GetSelectAllNodesCommand())
            {
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var id = GetId(reader);
                        var (_, node) = GetNode(reader);
                        if (node == null)
                        {
                            nodeIds.Add(id);
                            continue;
                        }

                        ids.Add(id);

                        if (!node.IsRootNode() && node.ParentGuid == Guid.Empty)
                        {
                            if (childrenByParent.TryGetValue(tempParentId, out var childrenIds))
                            {
                                childrenIds.Add(id);
                            }
                            else
                            {
                                childrenByParent[tempParentId] = new List<Guid> { id };
                            }
                        }
                        else
                        {
                            if (childrenByParent.TryGetValue(node.ParentGuid, out var childrenIds))
                            {
                                childrenIds.Add(id);
                            }
                            else
                            {
                                childrenByParent[node.ParentGuid] = new List<Guid> { id };
                            }
                        }
                    }
                }
            }

            return new ModelPartVersionStorageCache(ids, nodeIds, childrenByParent);
        }

        /// <summary>
        /// Read-only with an in-memory journal, so the local copy is never written. SetDefaults
        /// false keeps the provider from applying its own startup settings.
        /// </summary>
        private static SQLiteConnection GetConnection(string fileName)
        {
            var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder
            {
                DataSource = fileName,
                ReadOnly = true,
                PageSize = 4096,
                CacheSize = 1000000,
                JournalMode = SQLiteJournalModeEnum.Memory,
                SyncMode = SynchronizationModes.Normal,
                SetDefaults = false,
                DateTimeKind = DateTimeKind.Utc
            }.ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Assumes the first column of each table is the row's Guid key.
        /// </summary>
        private static Guid GetId(SQLiteDataReader reader)
        {
            return reader.GetGuid(0);
        }

        /// <summary>
        /// The row key overwrites the node's Guid, so node.Guid always matches the id returned
        /// beside it.
        /// </summary>
        private static (Guid? id, IfcNode node) GetNode(SQLiteDataReader reader)
        {
            var node = BimProtoSerializer.Deserialize<IfcNode>(GetData(reader));
            node.ThrowIfIfcNodeDataInvalid();
            var id = GetId(reader);
            if (node != null)
            {
                node.Guid = id;
            }

            return (id, node);
        }

        private static ElementPropertySet[] GetAttributes(SQLiteDataReader reader)
        {
            return BimProtoSerializer.Deserialize<ElementPropertySet[]>(GetData(reader));
        }

        private static ModelMesh GetModelMesh(SQLiteDataReader reader)
        {
            return BimProtoSerializer.Deserialize<ModelMesh>(GetData(reader));
        }

        /// <summary>
        /// A data value that is not a byte array, such as NULL, comes back as null and is passed to
        /// the deserializer as such.
        /// </summary>
        private static byte[] GetData(SQLiteDataReader reader)
        {
            return reader["data"] as byte[];
        }

        /// <summary>
        /// Index 0 is the only parameter added by GetSelectCommand.
        /// </summary>
        private static void SetIdParameterValue(SQLiteCommand command, Guid value)
        {
            // Since the parameter object is shared, setting it here also changes the value seen by
            // the other cached commands.
            command.Parameters[0].Value = value;
        }

        #region Sql Command

        /// <summary>
        /// Not cached, so each call creates a new command.
        /// </summary>
        private SQLiteCommand GetSelectAllNodesCommand()
        {
            return new SQLiteCommand("SELECT * FROM [nodes]", Connection);
        }

        private SQLiteCommand GetSelectNodeCommand(Guid id)
        {
            if (_selectNodeCommand == null)
            {
                _selectNodeCommand = GetSelectCommand("nodes", "object_id");
            }

            SetIdParameterValue(_selectNodeCommand, id);
            return _selectNodeCommand;
        }

        private SQLiteCommand GetSelectAttributesCommand(Guid id)
        {
            if (_selectAttributesCommand == null)
            {
                _selectAttributesCommand = GetSelectCommand("attributes", "object_id");
            }

            SetIdParameterValue(_selectAttributesCommand, id);
            return _selectAttributesCommand;
        }

        /// <summary>
        /// Tessellation rows are keyed by the id column, unlike nodes and attributes, which use
        /// object_id.
        /// </summary>
        private SQLiteCommand GetSelectModelMeshCommand(Guid id)
        {
            if (_selectModelMeshCommand == null)
            {
                _selectModelMeshCommand = GetSelectCommand("tessellations", "id");
            }

            SetIdParameterValue(_selectModelMeshCommand, id);
            return _selectModelMeshCommand;
        }

        private SQLiteCommand GetSelectCommand(string tableName, string idColumnName)
        {
            var idParameter = GetIdParameter();
            var command = new SQLiteCommand($"SELECT * FROM [{tableName}] WHERE [{idColumnName}] = {idParameter.ParameterName}", Connection);
            command.Parameters.Add(idParameter);
            return command;
        }

        private SQLiteParameter GetIdParameter()
        {
            return _idParameter ?? (_idParameter = new SQLiteParameter
            {
                ParameterName = "@id",
                DbType = DbType.Guid
            });
        }

        #endregion

        /// <summary>
        /// The manager is released only if a connection was opened, which matches the single
        /// CreateDatabase call made by Connection.
        /// </summary>
        public void Dispose()
        {
            _connection?.Dispose();
            if (_connection != null)
            {
                ModelPartDatabaseManager.DeleteDatabase(_file.Id);
            }
            _selectNodeCommand?.Dispose();
            _selectAttributesCommand?.Dispose();
            _selectModelMeshCommand?.Dispose();
        }
    }
}
