/*
 * Keeps tessellated solids, the nodes that place them, and two text settings (precision and local
 * coordinates) in one SQLite file. Writes go through a read-write connection, and bulk reads go
 * through a second read-only connection to the same file. Each SQL statement is built once in the
 * constructor as a reusable command, and each call acquires it, binds values and runs it. A node
 * refers to a solid through its representation id, and solids that no node refers to are removed
 * only when RemoveSolids is called. Once the file is flagged broken, the data methods do nothing
 * or return empty results.
 */
using Welletec.Pilot.BimUtils.Database.BimReaders;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;

namespace Welletec.Pilot.BimUtils.Database.BimSolidReaderWriter
{
    /// <summary>
    /// Implements the storage interface over SQLite and owns both connections and every prepared
    /// command, releasing them in Dispose.
    /// </summary>
    public class BimSolidStorageDatabaseAdapter : IBimSolidStorageDatabaseAdapter, IDisposable
    {
        /// <summary>
        /// Set first in Dispose. The readers check it between rows so that an enumeration still in
        /// progress stops yielding.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Used for every insert, replace and delete, for transactions, and for the single-solid
        /// lookup.
        /// </summary>
        private readonly SQLiteConnection _writeConnection;
        /// <summary>
        /// Opened read-only on the same file and used for the full-table scans and the settings
        /// reads.
        /// </summary>
        private readonly SQLiteConnection _readConnection;

        private readonly BimDatabaseAdapterCommand _cleanSolidsCommand;
        private readonly BimDatabaseAdapterCommand _deleteSolidCommand;
        private readonly BimDatabaseAdapterCommand _deleteNodeCommand;

        private readonly BimDatabaseAdapterCommand _updateSettingsCommand;
        private readonly BimDatabaseAdapterCommand _updateSolidCommand;
        private readonly BimDatabaseAdapterCommand _updateNodesCommand;

        private readonly BimDatabaseAdapterCommand _selectAllSolidsCommand;
        private readonly BimDatabaseAdapterCommand _selectAllNodesCommand;
        private readonly BimDatabaseAdapterCommand _selectSingleSolidCommand;

        private readonly BimDatabaseAdapterCommand _selectSettingsCommand;
        private readonly BimDatabaseAdapterCommand _selectLocalCoordinatesCommand;

        /// <summary>
        /// True when database creation reported an error text. Connections and commands are still
        /// created, but the public data methods check this flag and return at once.
        /// </summary>
        private readonly bool _isBroken;

        /// <summary>
        /// Creates or opens the schema first, then opens both connections and builds all commands.
        /// Any non-empty error from the creator marks the adapter broken instead of throwing.
        /// </summary>
        public BimSolidStorageDatabaseAdapter(string filename, bool isNewFile = true)
        {
            var databaseCreator = new SolidStorageDatabaseCreator();
            var error = databaseCreator.CreateSolidsDatabase(filename, isNewFile);
            if (!string.IsNullOrEmpty(error))
                _isBroken = true;

            _writeConnection = new DatabaseConnector().ConnectReadWrite(filename);
            _readConnection = new DatabaseConnector().ConnectReadOnly(filename);

            // Deletes each solid whose representation id is not used by any node row, so removing
            // nodes first and then calling RemoveSolids drops the solids they left unused.
            _cleanSolidsCommand = new BimDatabaseAdapterCommand(_writeConnection,
                setup => setup
                    .WithCommandText(
                        "DELETE FROM solids as s " +
                        "WHERE NOT EXISTS(SELECT NULL " +
                        "FROM nodes as n WHERE n.representation_id = s.representation_id);"
                    )
            );

            _deleteSolidCommand = new BimDatabaseAdapterCommand(_writeConnection,
                setup => setup
                    .WithCommandParameter("@representation_id", DbType.Guid)
                    .WithCommandText(
                        "DELETE FROM solids " +
                        "WHERE representation_id = @representation_id;"
                    )
            );

            _deleteNodeCommand = new BimDatabaseAdapterCommand(_writeConnection,
                setup => setup
                    .WithCommandParameter("@node_id", DbType.Guid)
                    .WithCommandText(
                        "DELETE FROM nodes " +
                        "WHERE node_id = @node_id;"
                    )
            );

            _updateSettingsCommand = new BimDatabaseAdapterCommand(_writeConnection,
                setup => setup
                    .WithCommandParameter("@name", DbType.String)
                    .WithCommandParameter("@value", DbType.String)
                    .WithCommandText(
                        "REPLACE INTO [settings] " +
                        "(name, value) " +
                        "VALUES " +
                        "(@name, @value);"
                    )
            );

            _updateSolidCommand = new BimDatabaseAdapterCommand(_writeConnection,
                setup => setup
                    .WithCommandParameter("@representation_id", DbType.Guid)
                    .WithCommandParameter("@data", DbType.Binary)
                    .WithCommandText(
                        "REPLACE INTO [solids] " +
                        "(representation_id, data) " +
                        "VALUES " +
                        "(@representation_id, @data);"
                    )
            );

            // The column list names the binary column transform while the parameter is
            // @transformation. The mapping is by position in VALUES, so the seventh placeholder
            // fills polygonal.
            _updateNodesCommand = new BimDatabaseAdapterCommand(_writeConnection,
                setup => setup
                    .WithCommandParameter("@id", DbType.Guid)
                    .WithCommandParameter("@node_id", DbType.Guid)
                    .WithCommandParameter("@representation_id", DbType.Guid)
                    .WithCommandParameter("@ifc_type", DbType.Int32)
                    .WithCommandParameter("@bounds", DbType.Binary)
                    .WithCommandParameter("@transformation", DbType.Binary)
                    .WithCommandParameter("@polygonal", DbType.Boolean)
                    .WithCommandText(
                        "REPLACE INTO [nodes] " +
                        "(id, node_id, representation_id, ifc_type, bounds, transform, polygonal) " +
                        "VALUES " +
                        "(@id, @node_id, @representation_id, @ifc_type, @bounds, @transformation, @polygonal);"
                    )
            );

            _selectAllSolidsCommand = new BimDatabaseAdapterCommand(_readConnection,
                setup => setup.
                    WithCommandText(
                        "SELECT * FROM solids;"
                    )
            );

            // Rows come back sorted by node id, so all rows for one node are adjacent in the
            // enumeration.
            _selectAllNodesCommand = new BimDatabaseAdapterCommand(_readConnection,
                setup => setup
                    .WithCommandText(
                        "SELECT * FROM nodes ORDER BY node_id;"
                    )
            );

            // Bound to the write connection, so within a transaction begun by BeginTransaction it
            // sees solids written on that connection before commit.
            _selectSingleSolidCommand = new BimDatabaseAdapterCommand(_writeConnection,
                setup => setup
                    .WithCommandParameter("@representation_id", DbType.Guid)
                    .WithCommandText(
                        "SELECT * FROM solids WHERE representation_id = @representation_id;"
                    )
            );

            // Reads only the row named precision. A missing row yields no result and the caller
            // maps that to 0.
            _selectSettingsCommand = new BimDatabaseAdapterCommand(_readConnection,
                setup => setup
                    .WithCommandText(
                        "SELECT value FROM settings WHERE name = 'precision';"
                    )
            );

            _selectLocalCoordinatesCommand = new BimDatabaseAdapterCommand(_readConnection,
                setup => setup
                    .WithCommandText(
                        "SELECT value FROM settings WHERE name = 'localcoordinates';"
                    )
            );
        }


        public bool IsBroken => _isBroken;




        /// <summary>
        /// The transaction belongs to the write connection, so it covers the update and remove
        /// methods and the single-solid lookup, not the bulk scans on the read connection. The
        /// caller owns and must commit or dispose it.
        /// </summary>
        public IDbTransaction BeginTransaction()
        {
            return _writeConnection.BeginTransaction();
        }

        public void UpdatePrecision(double precision)
        {
            if (_isBroken)
                return;

            // The value is formatted with CultureInfo.InvariantCulture, and ReadPrecision parses it
            // with the same culture, falling back to the current culture for values stored earlier.
            using (var cmd = _updateSettingsCommand.AcquireCommand()
            .WithCommandValue("@name", "precision")
            .WithCommandValue("@value", precision.ToString(CultureInfo.InvariantCulture))
            ) cmd.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Stored as one text value joined by semicolons using the current culture, for example
        /// 1.5, 2, 3 becomes "1.5;2;3" under an invariant-style culture or "1,5;2;3" under a comma
        /// culture. GetLocalCordinates returns this text unparsed.
        /// </summary>
        public void UpdateLocalCordinates(double x, double y, double z)
        {
            if (_isBroken)
                return;

            using (var cmd = _updateSettingsCommand.AcquireCommand()
            .WithCommandValue("@name", "localcoordinates")
            .WithCommandValue("@value", 
            x.ToString(CultureInfo.CurrentCulture) +
            ";" + 
            y.ToString(CultureInfo.CurrentCulture) +
            ";" + 
            z.ToString(CultureInfo.CurrentCulture))
            ) cmd.Command.ExecuteNonQuery();
        }


        /// <summary>
        /// Replaces the data stored under the representation id, or adds it if absent. Nodes are
        /// not touched.
        /// </summary>
        public void UpdateSolid(Guid tessId, byte[] solid)
        {
            if (_isBroken)
                return;

            using (var cmd = _updateSolidCommand.AcquireCommand()
            .WithCommandValue("@representation_id", tessId)
            .WithCommandValue("@data", solid)
            ) cmd.Command.ExecuteNonQuery();
        }


        /// <summary>
        /// A new row id is generated on every call. Whether a repeated call for the same node
        /// replaces a row or adds one depends on the unique keys of the nodes table. The transform
        /// and bounds bytes are stored as given.
        /// </summary>
        public void UpdateSolidNode(Guid nodeId, Guid tessId, int type, byte[] transform, byte[] bounds, bool isMesh)
        {
            if (_isBroken)
                return;

            using (var cmd = _updateNodesCommand.AcquireCommand()
            .WithCommandValue("@id", Guid.NewGuid())
            .WithCommandValue("@node_id", nodeId)
            .WithCommandValue("@representation_id", tessId)
            .WithCommandValue("@ifc_type", type)
            .WithCommandValue("@bounds", bounds)
            .WithCommandValue("@transformation", transform)
            .WithCommandValue("@polygonal", isMesh)
            ) cmd.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the solid regardless of whether nodes still refer to it. Those node rows remain
        /// with a dangling representation id.
        /// </summary>
        public void RemoveSolid(Guid tessellationId)
        {
            if (_isBroken)
                return;

            using (var cmd = _deleteSolidCommand.AcquireCommand()
            .WithCommandValue("@representation_id", tessellationId)
            ) cmd.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Does not take an id. It removes every solid left without a node, using the cleanup
        /// statement built in the constructor.
        /// </summary>
        public void RemoveSolids()
        {
            if (_isBroken)
                return;

            using (var cmd = _cleanSolidsCommand.AcquireCommand())
                cmd.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes every node row with this node id. The solid it used stays until RemoveSolids
        /// runs.
        /// </summary>
        public void RemoveNode(Guid nodeId)
        {
            if (_isBroken)
                return;

            using (var cmd = _deleteNodeCommand.AcquireCommand()
            .WithCommandValue("@node_id", nodeId)
            ) cmd.Command.ExecuteNonQuery();
        }




        public bool CheckDisposed()
        {
            return _isDisposed;
        }


        /// <summary>
        /// The query runs before the disposal and connection-state checks. Returns 0 when broken,
        /// disposed, closed, or when no precision row exists, so callers cannot tell a stored 0
        /// from a missing setting.
        /// </summary>
        public double SelectPrecision()
        {
            if (_isBroken)
                return 0;

            using (var cmd = _selectSettingsCommand.AcquireCommand())
            using (var reader = cmd.Command.ExecuteReader())
                return CheckDisposed() ||
                cmd.Command.Connection.State != ConnectionState.Open ||
                !reader.Read()
                    ? 0 : ReadPrecision(reader);
        }

        /// <summary>
        /// Returns the raw "x;y;z" text, or an empty string when broken, disposed, closed, or when
        /// the setting is absent or NULL.
        /// </summary>
        public string GetLocalCordinates()
        {
            if (_isBroken)
                return string.Empty;

            using (var cmd = _selectLocalCoordinatesCommand.AcquireCommand())
            using (var reader = cmd.Command.ExecuteReader())
                return CheckDisposed() ||
                cmd.Command.Connection.State != ConnectionState.Open ||
                !reader.Read()
                    ? string.Empty : ReadLocalCoordinates(reader);
        }


        /// <summary>
        /// Lazy iterator: the broken check, the command and the reader all start on the first
        /// MoveNext, not at the call. They are held until enumeration finishes or the enumerator is
        /// disposed, so callers should finish or dispose the enumeration.
        /// </summary>
        public IEnumerable<SolidDataStorageItem> SelectSolids()
        {
            if (_isBroken)
                yield break;

            using (var command = _selectAllSolidsCommand.AcquireCommand())
            using (var reader = command.Command.ExecuteReader())
            {
                if (CheckDisposed() ||
                command.Command.Connection.State != ConnectionState.Open)
                    yield break;

                // The disposal flag is tested before each read and again inside the loop, so a
                // Dispose during enumeration ends it at the next row instead of reading from
                // released objects.
                while (!CheckDisposed() && reader.Read())
                {
                    if (CheckDisposed() ||
                    command.Command.Connection.State != ConnectionState.Open)
                        yield break;

                    yield return ReadSolid(reader);
                }
            } 
        }

        /// <summary>
        /// Same lazy pattern as SelectSolids, yielding node rows in node-id order from the
        /// read-only connection.
        /// </summary>
        public IEnumerable<SolidStorageItem> SelectSolidNodes()
        {
            if (_isBroken)
                yield break;

            using (var command = _selectAllNodesCommand.AcquireCommand())
            using (var reader = command.Command.ExecuteReader())
            {
                if (CheckDisposed() ||
                command.Command.Connection.State != ConnectionState.Open)
                    yield break;

                while (!CheckDisposed() && reader.Read())
                {
                    if (CheckDisposed() ||
                    command.Command.Connection.State != ConnectionState.Open)
                        yield break;

                    yield return ReadSolidNode(reader);
                }
            }
        }
           
        /// <summary>
        /// Returns null when broken, disposed, closed or when no solid has this id. Only the first
        /// row is read.
        /// </summary>
        public SolidDataStorageItem SelectSolidItem(Guid id)
        {
            if (_isBroken)
                return null;

            using (var cmd = _selectSingleSolidCommand.AcquireCommand()
            .WithCommandValue("@representation_id", id)
            ) 
            using (var reader = cmd.Command.ExecuteReader())
                return CheckDisposed() ||
                cmd.Command.Connection.State != ConnectionState.Open ||
                !reader.Read() 
                    ? null : ReadSolid(reader);
        }




        private double ReadPrecision(SQLiteDataReader reader)
        {
            var precision = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
            // An empty or NULL value reads as 0, the same result the caller gets when the setting
            // row is missing. The stored text is parsed with the invariant culture. Text that does
            // not parse that way, such as "0,001" stored under a comma culture, is parsed with the
            // current culture.
            if (!string.IsNullOrEmpty(precision))
            {
                if (double.TryParse(precision, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                    return value;
                return double.Parse(precision, CultureInfo.CurrentCulture);
            }

            return 0;
        }

        /// <summary>
        /// A NULL or empty value both come back as an empty string, matching the caller's result
        /// for a missing row.
        /// </summary>
        private string ReadLocalCoordinates(SQLiteDataReader reader)
        {
            var localCordinates = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
            if (!string.IsNullOrEmpty(localCordinates))
                return localCordinates;

            return string.Empty;
        }

        /// <summary>
        /// Reads by position: column 0 is the representation id and column 1 the data. A NULL id
        /// becomes Guid.Empty and NULL data an empty array, so callers get no nulls.
        /// </summary>
        private SolidDataStorageItem ReadSolid(SQLiteDataReader reader)
        {
            var repId = reader.IsDBNull(0) ? Guid.Empty : reader.GetGuid(0);
            var data = reader.IsDBNull(1) ? Array.Empty<byte>() : reader.GetFieldValue<byte[]>(1);

            return new SolidDataStorageItem
            {
                TessellationId = repId,
                Data = data
            };
        }

        /// <summary>
        /// Column 0, the row id, is skipped. The ordinals 1 to 6 assume the table's column order is
        /// node_id, representation_id, ifc_type, bounds, transform, polygonal. A NULL type reads as
        /// -1, NULL blobs as empty arrays and a NULL polygonal flag as false.
        /// </summary>
        private SolidStorageItem ReadSolidNode(SQLiteDataReader reader)
        {
            var nodeId = reader.IsDBNull(1) ? Guid.Empty : reader.GetGuid(1);
            var repId = reader.IsDBNull(2) ? Guid.Empty : reader.GetGuid(2);
            var type = reader.IsDBNull(3) ? -1 : reader.GetInt32(3);
            var bounds = reader.IsDBNull(4) ? Array.Empty<byte>() : reader.GetFieldValue<byte[]>(4);
            var trans = reader.IsDBNull(5) ? Array.Empty<byte>() : reader.GetFieldValue<byte[]>(5);
            var isMesh = !reader.IsDBNull(6) && reader.GetBoolean(6);

            return new SolidStorageItem
            {
                NodeId = nodeId,
                TessellationId = repId,
                Bounds = bounds,
                Transformation = trans,
                IsMesh = isMesh,
                NodeType = type
            };
        }





        #region IDisposable Support
        /// <summary>
        /// Commands are disposed before the connections they were built on. The flag is raised
        /// first so the readers stop at their next check.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;

            _cleanSolidsCommand.Dispose();
            _deleteSolidCommand.Dispose();
            _deleteNodeCommand.Dispose();

            _updateSettingsCommand.Dispose();
            _updateSolidCommand.Dispose();
            _updateNodesCommand.Dispose();

            _selectAllSolidsCommand.Dispose();
            _selectAllNodesCommand.Dispose();
            _selectSingleSolidCommand.Dispose();
            _selectSettingsCommand.Dispose();
            _selectLocalCoordinatesCommand.Dispose();

            _writeConnection.Dispose();
            _readConnection.Dispose();
        }
        #endregion
    }
}
