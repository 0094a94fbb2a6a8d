/*
 * Stores IFC solids in a SQLite file and reads them back, through layers that run from a façade
 * down to single-purpose command objects. IfcSolidStorage is the façade. Initialize opens a
 * transaction on the adapter's write connection, StoreSolid queues each write as a background
 * task, and Commit waits for every queued task before committing, so Initialize must come before
 * Commit. SolidStorageFileCleaner passes every call to another storage and also deletes a stored
 * file when disposed. The adapter keeps one read-write and one read-only connection. It writes
 * through updater and deleter commands and reads through pooled selector objects, which build
 * SolidStorageItem values by deserializing the rows' binary columns.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimServer.Process.Data;
using log4net;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using System.Text;

namespace Welletec.Pilot.BimServer.Process.SolidStorage
{
    /// <summary>
    /// Façade over the database adapter that runs solid writes in the background and joins them at
    /// Commit; it owns the adapter and disposes it.
    /// </summary>
    internal class IfcSolidStorage : IIfcSolidStorageWrapper
    {
        /// <summary>
        /// Cancelled in Dispose, so a Commit still blocked waiting on the queue stops waiting.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource;
        private readonly IIfcSolidStorageDatabaseAdapter _solidsAdapter;
        private readonly string _databaseFilename;
        /// <summary>
        /// Holds every write task started by StoreSolid; Commit waits on the whole list.
        /// </summary>
        private readonly List<Task> _queue;
        private readonly ILog _logger;
        /// <summary>
        /// Set only by Initialize, and Commit dereferences it, so calling Commit before Initialize
        /// fails with a null reference.
        /// </summary>
        private IDbTransaction _transaction;

        public IfcSolidStorage(IIfcSolidStorageDatabaseAdapter solidsAdapter, string databaseFilename, ILog logger)
        {
            _solidsAdapter = solidsAdapter;
            _databaseFilename = databaseFilename;
            _logger = logger;
            _queue = new List<Task>();
            _tokenSource = new CancellationTokenSource();
        }

        public bool IsEmpty()
        {
            return _solidsAdapter.IsEmpty();
        }

        /// <summary>
        /// The transaction begins on the adapter's write connection, the same connection
        /// UpdateSolids locks and writes through, so queued writes land inside it. Returns the
        /// database filename given to the constructor.
        /// </summary>
        public string Initialize()
        {
            _transaction = _solidsAdapter.BeginTransaction();

            return _databaseFilename;
        }
        public void Commit()
        {
            // Waits for all queued writes before committing. A faulted write shows up here as an
            // AggregateException, and a cancel from Dispose as an OperationCanceledException; in
            // either case the commit is not reached.
            Task.WaitAll(_queue.ToArray(), _tokenSource.Token);

            // The commit runs only while the transaction still reports a connection.
            if (_transaction.Connection != null)
            {
                _transaction.Commit();
            }
        }

        /// <summary>
        /// Returns as soon as the write is queued on the thread pool; the row exists only after the
        /// task has run. For example, three calls queue three tasks, which take the adapter's write
        /// lock one at a time, and Commit waits for all three.
        /// </summary>
        public void StoreSolid(string elementId, IfcType type, IList<byte[]> solidBytes, double[] dimensions, IList<SolidStoragePlacementItem> placements)
        {
            _queue.Add(Task.Run(() =>
            {
                // Failed writes are logged and rethrown, so Commit fails when the wait observes
                // the faulted task.
                try
                {
                    _solidsAdapter.UpdateSolids(elementId, type, solidBytes, dimensions, placements);
                }
                catch (Exception e)
                {
                    _logger.Error("Error writing solid to database", e);
                    throw;
                }
            }));
            
        }

        /// <summary>
        /// Unlike StoreSolid, this delete runs at once on the calling thread and does not go
        /// through the queue.
        /// </summary>
        public void RemoveSolid(string elementId)
        {
            _solidsAdapter.RemoveSolid(elementId);
        }

        /// <summary>
        /// Reads go straight to the adapter without waiting on queued writes, so a solid passed to
        /// StoreSolid moments ago may not have been written yet.
        /// </summary>
        public SolidStorageItem GetSolid(string id)
        {
            return _solidsAdapter.SelectSolid(id);
        }

        public IReadOnlyList<SolidStorageItem> GetSolids(IList<string> ids)
        {
            return _solidsAdapter.SelectSolids(ids);
        }

        public IDictionary<string, SolidStorageItem> GetSolids()
        {
            return _solidsAdapter.SelectSolids();
        }

        public IDictionary<string, SolidStorageItem> GetSolids(IEnumerable<IfcType> types)
        {
            return _solidsAdapter.SelectSolids(types);
        }

        public IReadOnlyList<DimensionsSolidStorageItem> GetDimensions()
        {
            return _solidsAdapter.SelectDimensions();
        }

        public IReadOnlyList<DimensionsSolidStorageItem> GetDimensions(IEnumerable<IfcType> types)
        {
            return _solidsAdapter.SelectDimensions(types);
        }

        /// <summary>
        /// Property writes go directly to the adapter's property updater, outside the write queue.
        /// </summary>
        public void StoreProperty(string key, string value)
        {
            _solidsAdapter.UpdateProperty(key, value);
        }

        public string GetProperty(string key)
        {
            return _solidsAdapter.GetProperty(key);
        }

        /// <summary>
        /// Cancelling before disposing the token source and the adapter releases any Commit waiting
        /// on queued writes before the connections close.
        /// </summary>
        public void Dispose()
        {
            _tokenSource.Cancel();
            _tokenSource?.Dispose();
            _solidsAdapter?.Dispose();

        }
    }

    /// <summary>
    /// Decorator that passes every call through unchanged to the wrapped storage and ties the
    /// lifetime of a stored file, identified by _fileId, to its own Dispose.
    /// </summary>
    internal class SolidStorageFileCleaner : IIfcSolidStorageWrapper
    {
        private readonly IIfcSolidStorageWrapper _solidStorageWrapper;
        private readonly Guid _fileId;
        private readonly IFileStorage _storage;

        public SolidStorageFileCleaner(IIfcSolidStorageWrapper solidStorageWrapper, Guid fileId, IFileStorage storage)
        {
            _solidStorageWrapper = solidStorageWrapper;
            _fileId = fileId;
            _storage = storage;
        }

        public bool IsEmpty()
        {
            return _solidStorageWrapper.IsEmpty();
        }

        public string Initialize()
        {
            return _solidStorageWrapper.Initialize();
        }

        public void Commit()
        {
            _solidStorageWrapper.Commit();
        }

        public void StoreSolid(string elementId, IfcType type, IList<byte[]> solidBytes, double[] dimensions, IList<SolidStoragePlacementItem> placements)
        {
            _solidStorageWrapper.StoreSolid(elementId, type, solidBytes, dimensions, placements);
        }

        public void RemoveSolid(string elementId)
        {
            _solidStorageWrapper.RemoveSolid(elementId);
        }

        public SolidStorageItem GetSolid(string id)
        {
            return _solidStorageWrapper.GetSolid(id);
        }

        public IReadOnlyList<SolidStorageItem> GetSolids(IList<string> ids)
        {
            return _solidStorageWrapper.GetSolids(ids);
        }

        public IDictionary<string, SolidStorageItem> GetSolids()
        {
            return _solidStorageWrapper.GetSolids();
        }

        public IDictionary<string, SolidStorageItem> GetSolids(IEnumerable<IfcType> types)
        {
            return _solidStorageWrapper.GetSolids(types);
        }

        public IReadOnlyList<DimensionsSolidStorageItem> GetDimensions()
        {
            return _solidStorageWrapper.GetDimensions();
        }

        public IReadOnlyList<DimensionsSolidStorageItem> GetDimensions(IEnumerable<IfcType> types)
        {
            return _solidStorageWrapper.GetDimensions(types);
        }

        public void StoreProperty(string key, string value)
        {
            _solidStorageWrapper.StoreProperty(key, value);
        }
        public string GetProperty(string key)
        {
            return _solidStorageWrapper.GetProperty(key);
        }

        /// <summary>
        /// The wrapped storage, and with it its database connections, is disposed before the file
        /// is deleted from storage.
        /// </summary>
        public void Dispose()
        {
            _solidStorageWrapper?.Dispose();
            _storage.DeleteFile(_fileId);
        }
    }

    /// <summary>
    /// Owns the SQLite file. Construction creates the database through SolidStorageDatabaseCreator
    /// and then opens separate read-write and read-only connections. Writes and deletes use
    /// commands on the write connection; reads go through command pools whose selectors all share
    /// the read connection.
    /// </summary>
    internal class IfcSolidStorageDatabaseAdapter : IIfcSolidStorageDatabaseAdapter
    {
        private readonly string _filename;
        private readonly SQLiteConnection _writeConnection;
        private readonly SQLiteConnection _readConnection;
        private readonly ServerOperations.ReadCommandPool<IfcSolidSelector> _solidSelector;
        private readonly IfcSolidDeleter _solidDeleter;
        private readonly ServerOperations.ReadCommandPool<RowCountSelector> _rowCountSelector;
        private readonly ServerOperations.ReadCommandPool<DimensionsSelector> _dimensionsSelector;
        private readonly ServerOperations.ReadCommandPool<PropertySelector> _propertySelector;
        private readonly PropertyUpdater _propertyUpdater;

        public IfcSolidStorageDatabaseAdapter(string filename)
        {
            _filename = filename;

            var solidsDatabaseCreator = new SolidStorageDatabaseCreator();
            // The database is created before either connection is opened, so both connections open
            // a file that already exists.
            solidsDatabaseCreator.CreateSolidsDatabase(filename);
            _writeConnection = new DatabaseConnector().ConnectReadWrite (filename);
            _readConnection = new DatabaseConnector().ConnectReadOnly (filename);

            _solidDeleter = new IfcSolidDeleter(_writeConnection);
            _propertyUpdater = new PropertyUpdater(_writeConnection);

            // Each pool is given a factory that builds its selector over the shared read-only
            // connection.
            _solidSelector = new ServerOperations.ReadCommandPool<IfcSolidSelector>(p =>
            {
                return new IfcSolidSelector(_readConnection);
            });

            _rowCountSelector = new ServerOperations.ReadCommandPool<RowCountSelector>(p =>
            {
                return new RowCountSelector(_readConnection);
            });

            _dimensionsSelector = new ServerOperations.ReadCommandPool<DimensionsSelector>(p =>
            {
                return new DimensionsSelector(_readConnection);
            });

            _propertySelector = new ServerOperations.ReadCommandPool<PropertySelector>(p =>
            {
                return new PropertySelector(_readConnection);
            });
        }

        /// <summary>
        /// The transaction is handed to the caller, which decides when it is committed.
        /// </summary>
        public IDbTransaction BeginTransaction()
        {
            return _writeConnection.BeginTransaction();
        }

        public void UpdateSolids(string elementId, IfcType type, IList<byte[]> solids, double[] dimensions, IList<SolidStoragePlacementItem> placements)
        {
            // StoreSolid runs this on thread-pool tasks, so the lock makes those tasks use the
            // shared write connection one at a time. A fresh updater is built and disposed on each
            // call.
            lock (_writeConnection)
            {
                using (var upd = new IfcSolidUpdater(_writeConnection))
                    upd.Insert(elementId, type, solids, dimensions, placements);
            }
        }

        public SolidStorageItem SelectSolid(string id)
        {
            // Single-row lookup by id through the pooled selector.
            return _solidSelector.ReadDto(x => x.SelectSolid(id));
        }

        public IReadOnlyList<SolidStorageItem> SelectSolids(IList<string> ids)
        {
            // Returns rows in reader order as a list, so duplicate ids are kept, unlike the
            // dictionary overloads.
            var result = _solidSelector.ReadList((x) => x.Select(ids));
            return result;
        }
        public IDictionary<string, SolidStorageItem> SelectSolids()
        {
            var result = _solidSelector.ReadDictionary((x) => x.Select());
            return result;
        }

        /// <summary>
        /// The enum is passed as its integer value, matching the object_type column.
        /// </summary>
        public IDictionary<string, SolidStorageItem> SelectSolids(IfcType type)
        {
            var result = _solidSelector.ReadDictionary((x) => x.Select((int) type));
            return result;
        }

        public IDictionary<string, SolidStorageItem> SelectSolids(IEnumerable<IfcType> types)
        {
            // The enums are turned into ints before the selector builds its IN list from them.
            var result = _solidSelector.ReadDictionary((x) => x.Select(types.Select(t => (int) t)));
            return result;
        }

        public IReadOnlyList<DimensionsSolidStorageItem> SelectDimensions()
        {
            var result = _dimensionsSelector.ReadList((x) => x.Select());
            return result;
        }

        public IReadOnlyList<DimensionsSolidStorageItem> SelectDimensions(IEnumerable<IfcType> types)
        {
            var result = _dimensionsSelector.ReadList((x) => x.Select(types.Select(t => (int)t)));
            return result;
        }

        public void RemoveSolid(string elementId)
        {
            _solidDeleter.Delete(elementId);
        }

        public bool IsEmpty()
        {
            // COUNT(*) over the solids table; the store counts as empty exactly when this is zero.
            var result = _rowCountSelector.ReadStruct(x => x.Select());
            return result == 0;
        }

        public void UpdateProperty(string key, string value)
        {
            _propertyUpdater.Update(key, value);
        }

        public string GetProperty(string key)
        {
            return _propertySelector.Read(x => x.Select(key));
        }

        /// <summary>
        /// Commands and pools are disposed before the connections they were built on.
        /// </summary>
        public void Dispose()
        {
            _solidSelector.Dispose();
            _solidDeleter.Dispose();
            _propertyUpdater.Dispose();
            _propertySelector.Dispose();
            _rowCountSelector.Dispose();
            _dimensionsSelector.Dispose();
            _writeConnection.Dispose();
            _readConnection.Dispose();
        }
    }

    /// <summary>
    /// Read-only counterpart that opens only a read-only connection and looks up solids by id.
    /// Unlike the adapter it does not create the database, so the file must already exist.
    /// </summary>
    internal class IfcSolidStorageDatabaseReader : IIfcSolidStorageDatabaseReader
    {
        private readonly SQLiteConnection _readConnection;
        private readonly ServerOperations.ReadCommandPool<IfcSolidSelector> _solidSelector;

        public IfcSolidStorageDatabaseReader(string filename)
        {
            _readConnection = new DatabaseConnector().ConnectReadOnly(filename);

            _solidSelector = new ServerOperations.ReadCommandPool<IfcSolidSelector>(p =>
            {
                return new IfcSolidSelector(_readConnection);
            });
        }

        public IReadOnlyList<SolidStorageItem> SelectSolids(IList<string> ids)
        {
            var result = _solidSelector.ReadList((x) => x.Select(ids));
            return result;
        }

        public void Dispose()
        {
            _solidSelector.Dispose();
            _readConnection.Dispose();
        }
    }

    /// <summary>
    /// Prepares one parameterized REPLACE command and reuses it, binding new values to the five
    /// parameters on each insert.
    /// </summary>
    internal class IfcSolidUpdater : IDisposable
    {
        private SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramType;
        private readonly SQLiteParameter _paramData;
        private readonly SQLiteParameter _paramDimensions;
        private readonly SQLiteParameter _paramPlacements;

        public IfcSolidUpdater(SQLiteConnection connection)
        {
            // REPLACE inserts the row. If the row collides with an existing row on a uniqueness
            // constraint of the table, that existing row is removed first.
            _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [solids] (object_id, object_type, data, dimensions, placements) VALUES (@object_id, @object_type, @data, @dimensions, @placements)" };

            _paramId = new SQLiteParameter { DbType = DbType.String, ParameterName = "@object_id" };
            _paramType = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@object_type" };
            _paramData = new SQLiteParameter { DbType = DbType.Binary, ParameterName = "@data" };
            _paramDimensions = new SQLiteParameter { DbType = DbType.Binary, ParameterName = "@dimensions" };
            _paramPlacements = new SQLiteParameter { DbType = DbType.Binary, ParameterName = "@placements" };

            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramType);
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramDimensions);
            _command.Parameters.Add(_paramPlacements);
        }

        public void Insert(string elementId, IfcType type, IList<byte[]> solids, double[] dimensions, IList<SolidStoragePlacementItem> placements)
        {
            _paramId.Value = elementId;
            _paramType.Value = (int) type;
            // The solid list, the dimensions and the placements are each serialized into a binary
            // blob; ReadItem and DimensionsSelector deserialize them with matching types.
            _paramData.Value = SolidProtoSerializer.Serialize(solids);
            _paramDimensions.Value = SolidProtoSerializer.Serialize(dimensions);
            _paramPlacements.Value = SolidProtoSerializer.Serialize(placements);
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Holds prebuilt SELECT commands over the solids table and turns result rows into
    /// SolidStorageItem values, either keyed by id or kept in row order.
    /// </summary>
    internal class IfcSolidSelector : IDisposable
    {
        private SQLiteCommand _command;
        private SQLiteCommand _selectSolidCommand;
        private SQLiteCommand _selectByTypeCommand;
        private SQLiteCommand _selectByTypesCommand;
        private SQLiteCommand _selectByIdsCommand;
        private readonly SQLiteParameter _paramTypes;
        private readonly SQLiteParameter _paramSolidId;

        public IfcSolidSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "SELECT * FROM solids" };
            _selectByTypeCommand = new SQLiteCommand(connection) { CommandText = "SELECT * FROM solids WHERE object_type = @object_type" };
            _paramTypes = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@object_type" };
            _selectByTypeCommand.Parameters.Add(_paramTypes);
            // This command has no fixed text. The type-list and id-list queries are rebuilt on
            // each call because their IN lists vary in length.
            _selectByTypesCommand = new SQLiteCommand(connection);
            _selectSolidCommand = new SQLiteCommand(connection) { CommandText = "SELECT * FROM solids WHERE object_id = @id" };
            _paramSolidId = new SQLiteParameter { DbType = DbType.String, ParameterName = "@id" };
            _selectSolidCommand.Parameters.Add(_paramSolidId);
            _selectByIdsCommand = new SQLiteCommand(connection);
        }

        public Dictionary<string, SolidStorageItem> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                return Read(reader);
            }
        }

        public Dictionary<string, SolidStorageItem> Select(int type)
        {
            _paramTypes.Value = type;
            using (var reader = _selectByTypeCommand.ExecuteReader())
            {
                return Read(reader);
            }
        }

        public Dictionary<string, SolidStorageItem> Select(IEnumerable<int> types)
        {
            // Types are ints, so they are written straight into the IN list; for types 3 and 7 the
            // text becomes "... WHERE object_type IN (3, 7)".
            var query = $"SELECT * FROM solids WHERE object_type IN ({string.Join(", ", types)})";
            _selectByTypesCommand.CommandText = query;
            using (var reader = _selectByTypesCommand.ExecuteReader())
            {
                return Read(reader);
            }
        }

        public SolidStorageItem SelectSolid(string id)
        {
            _paramSolidId.Value = id;
            using (var reader = _selectSolidCommand.ExecuteReader())
            {
                // Only the first matching row is read; no match gives null.
                return reader.Read() ? ReadItem(reader) : null;
            }
        }

        public IReadOnlyList<SolidStorageItem> Select(IList<string> ids)
        {
            // Each id has its single quotes doubled and is wrapped in quotes, so the ids "a" and
            // "o'b" give IN ('a', 'o''b'). A null id passes through Replace as null and is joined
            // as an empty string, giving ''.
            var query = $"SELECT * FROM solids WHERE object_id IN ('{string.Join("', '", ids.Select(id => id?.Replace("'", "''")))}')";
            _selectByIdsCommand.CommandText = query;
            using (var reader = _selectByIdsCommand.ExecuteReader())
            {
                return ReadList(reader);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
            _selectSolidCommand.Dispose();
            _selectByTypeCommand.Dispose();
            _selectByTypesCommand.Dispose();
            _selectByIdsCommand.Dispose();
        }

        /// <summary>
        /// Results are keyed by Id, so when two rows share an id the later row wins.
        /// </summary>
        private Dictionary<string, SolidStorageItem> Read(SQLiteDataReader reader)
        {
            var result = new Dictionary<string, SolidStorageItem>();
            
            while (reader.Read())
            {
                var item = ReadItem(reader);
                result[item.Id] = item;
            }

            return result;
        }

        /// <summary>
        /// Keeps every row in reader order, duplicates included.
        /// </summary>
        private IReadOnlyList<SolidStorageItem> ReadList(SQLiteDataReader reader)
        {
            var result = new List<SolidStorageItem>();

            while (reader.Read())
            {
                var item = ReadItem(reader);
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Reads columns by position 0 to 4, so it relies on SELECT * returning object_id,
        /// object_type, data, dimensions and placements in that order. A null id becomes an empty
        /// string and a null blob becomes an empty collection; object_type is read without a null
        /// check.
        /// </summary>
        private static SolidStorageItem ReadItem(SQLiteDataReader reader)
        {
            return new SolidStorageItem
            {
                Id = reader.IsDBNull(0) ? string.Empty : reader.GetString(0),
                Type = (IfcType)reader.GetInt32(1),
                Data =  reader.IsDBNull(2) 
                        ? new List<byte[]>() 
                        : SolidProtoSerializer.Deserialize<List<byte[]>>(reader.GetFieldValue<byte[]>(2)),
                Dimensions = reader.IsDBNull(3) 
                        ? new double[]{}
                        : SolidProtoSerializer.Deserialize<double[]>(reader.GetFieldValue<byte[]>(3)),
                Placements = reader.IsDBNull(4) 
                        ? new List<SolidStoragePlacementItem>() 
                        : SolidProtoSerializer.Deserialize<List<SolidStoragePlacementItem>>(reader.GetFieldValue<byte[]>(4))
            };
        }
    }

    /// <summary>
    /// Counts the rows in the solids table for the emptiness check.
    /// </summary>
    internal class RowCountSelector : IDisposable
    {
        protected SQLiteCommand Command;

        public RowCountSelector(SQLiteConnection connection)
        {
            Command = new SQLiteCommand(connection) { CommandText = "SELECT COUNT(*) FROM  solids" };
        }

        public int Select()
        {
            // The scalar is converted with Convert.ToInt32 rather than cast, which accepts
            // whichever integer type the provider returns.
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        public void Dispose()
        {
            Command.Dispose();
        }
    }

    /// <summary>
    /// Reusable parameterized delete by object_id; an id with no matching row deletes nothing.
    /// </summary>
    internal class IfcSolidDeleter : IDisposable
    {
        private SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public IfcSolidDeleter(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "DELETE FROM solids WHERE object_id = @object_id;" };

            _paramId = new SQLiteParameter { DbType = DbType.String, ParameterName = "@object_id" };

            _command.Parameters.Add(_paramId);
        }

        public void Delete(string elementId)
        {
            // The parameter is rebound on each call, so one prepared command serves every delete.
            _paramId.Value = elementId;
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// Reads only object_id and dimensions, so the solid data and placement blobs are never
    /// deserialized for these queries.
    /// </summary>
    internal class DimensionsSelector : IDisposable
    {
        private SQLiteCommand _command;
        private SQLiteCommand _selectByTypesCommand;

        public DimensionsSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "SELECT object_id, dimensions FROM solids" };
            _selectByTypesCommand = new SQLiteCommand(connection);
        }
        public IReadOnlyList<DimensionsSolidStorageItem> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                return Read(reader);
            }
        }
        public IReadOnlyList<DimensionsSolidStorageItem> Select(IEnumerable<int> types)
        {
            // Builds the IN list the same way as IfcSolidSelector, with the type ints written into
            // the query text.
            var query = $"SELECT object_id, dimensions FROM solids WHERE object_type IN ({string.Join(", ", types)})";
            _selectByTypesCommand.CommandText = query;
            using (var reader = _selectByTypesCommand.ExecuteReader())
            {
                return Read(reader);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
            _selectByTypesCommand.Dispose();
        }

        /// <summary>
        /// A null id gives an empty string and a null dimensions blob gives an empty array; rows
        /// stay in reader order.
        /// </summary>
        private IReadOnlyList<DimensionsSolidStorageItem> Read(SQLiteDataReader reader)
        {
            var result = new List<DimensionsSolidStorageItem>();

            while (reader.Read())
            {
                var item = new DimensionsSolidStorageItem
                {
                    Id = reader.IsDBNull(0) ? string.Empty : reader.GetString(0),
                    Dimensions = reader.IsDBNull(1)
                        ? new double[] { }
                        : SolidProtoSerializer.Deserialize<double[]>(reader.GetFieldValue<byte[]>(1))
                };

                result.Add(item);
            }

            return result;
        }
    }
}
