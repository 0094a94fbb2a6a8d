/*
 * Opens or creates a SQLite point-cloud database through DatabaseCreator, stamps new files with
 * the current version, and prepares three parameterized INSERT commands once in the constructor.
 * Each Add method acquires its command, fills the named parameters and inserts one row into
 * hierarchy, points or metadata. Callers can wrap a batch of inserts in the transaction from
 * BeginTransaction; Dispose releases the commands and then the connection.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimUtils.Database.BimReaders;

namespace Welletec.Pilot.BimServer.Process.ObjectCreate
{
    public class PointCloudWriter : IDisposable
    {
        public const int ACTUAL_VERSION = 3;
        /// <summary>
        /// Each parameter name must match its placeholder in the SQL text below, since values are
        /// bound by these strings.
        /// </summary>
        public const string ID = "@id";
        public const string DATA_ID = "@data_id";
        public const string TYPE = "@type";
        public const string MASK = "@mask";
        public const string NUM_POINTS = "@num_points";
        public const string OFFSET = "@offset";
        public const string SIZE = "@size";
        public const string X_MIN = "@xmin";
        public const string Y_MIN = "@ymin";
        public const string Z_MIN = "@zmin";
        public const string X_MAX = "@xmax";
        public const string Y_MAX = "@ymax";
        public const string Z_MAX = "@zmax";
        public const string PARAMETER = "@parameter";
        public const string VALUE = "@value";
        public const string DATA = "@data";

        private readonly SQLiteConnection _connection;
        private readonly BimDatabaseAdapterCommand _addNodeToHierarchyCommand;
        private readonly BimDatabaseAdapterCommand _addPointsDataForNodeCommand;
        private readonly BimDatabaseAdapterCommand _addMetadataCommand;

        /// <summary>
        /// Read once in the constructor and cached; later GetDatabaseVersion calls do not query the
        /// file again.
        /// </summary>
        private readonly long _version;

        public PointCloudWriter(string filename, bool isNewFile = true)
        {
            var databaseCreator = new DatabaseCreator();
            _connection = databaseCreator.CreatePointCloudDatabase(filename);
            // An existing file keeps its stored version, so _version can differ from
            // ACTUAL_VERSION when isNewFile is false.
            if (isNewFile)
                databaseCreator.SetDatabaseVersion(_connection, ACTUAL_VERSION);
            _version = DatabaseCreator.GetDatabaseVersion(_connection);
            // Parameter types are declared once here; the INSERT lists no columns, so the thirteen
            // values must follow the column order of the hierarchy table.
            _addNodeToHierarchyCommand = new BimDatabaseAdapterCommand(_connection, (setup) =>
                setup.WithCommandParameter(ID, DbType.Int32)
                    .WithCommandParameter(DATA_ID, DbType.Int32)
                    .WithCommandParameter(TYPE, DbType.Int16)
                    .WithCommandParameter(MASK, DbType.Int16)
                    .WithCommandParameter(NUM_POINTS, DbType.Int32)
                    .WithCommandParameter(OFFSET, DbType.Int64)
                    .WithCommandParameter(SIZE, DbType.Int64)
                    .WithCommandParameter(X_MIN, DbType.Double)
                    .WithCommandParameter(Y_MIN, DbType.Double)
                    .WithCommandParameter(Z_MIN, DbType.Double)
                    .WithCommandParameter(X_MAX, DbType.Double)
                    .WithCommandParameter(Y_MAX, DbType.Double)
                    .WithCommandParameter(Z_MAX, DbType.Double)
                    .WithCommandText(@"
                INSERT INTO hierarchy VALUES (
                @id,
                @data_id,
                @type,
                @mask,
                @num_points,
                @offset,
                @size,
                @xmin,
                @ymin,
                @zmin,
                @xmax,
                @ymax,
                @zmax
            );"));

            // The id here is the data index, the same value written into the data_id column of
            // hierarchy, so a node row and its blob share that number.
            _addPointsDataForNodeCommand = new BimDatabaseAdapterCommand(_connection, (setup) =>
                setup.WithCommandParameter(ID, DbType.Int32)
                    .WithCommandParameter(DATA, DbType.Binary)
                    .WithCommandText(@"
                INSERT INTO points VALUES (
                @id,
                @data
            );"));

            // Metadata is stored as a pair of text values, name and value.
            _addMetadataCommand = new BimDatabaseAdapterCommand(_connection, (setup) =>
                setup.WithCommandParameter(PARAMETER, DbType.String)
                    .WithCommandParameter(VALUE, DbType.String)
                    .WithCommandText(@"
                INSERT INTO metadata VALUES (
                @parameter,
                @value
            );"));
        }

        public void AddNodeToHierarchy(int index, int dataIndex, byte type, byte mask, int numPoints, long offset,
            long size, double xMin,
            double yMin, double zMin, double xMax, double yMax, double zMax)
        {
            // The using declaration disposes the acquired command when the method returns, after
            // the insert; byte type and mask are bound to Int16 parameters, so values 0 to 255
            // fit.
            using var poolCommand = _addNodeToHierarchyCommand.AcquireCommand()
                .WithCommandValue(ID, index)
                .WithCommandValue(DATA_ID, dataIndex)
                .WithCommandValue(TYPE, type)
                .WithCommandValue(MASK, mask)
                .WithCommandValue(NUM_POINTS, numPoints)
                .WithCommandValue(OFFSET, offset)
                .WithCommandValue(SIZE, size)
                .WithCommandValue(X_MIN, xMin)
                .WithCommandValue(Y_MIN, yMin)
                .WithCommandValue(Z_MIN, zMin)
                .WithCommandValue(X_MAX, xMax)
                .WithCommandValue(Y_MAX, yMax)
                .WithCommandValue(Z_MAX, zMax);
            // An SQLite error from the insert propagates to the caller as an exception.
            poolCommand.Command.ExecuteNonQuery();
        }

        public void AddPointsDataForNode(int dataIndex, byte[] data)
        {
            // data is bound as a Binary parameter and stored as one blob for the node's data
            // index.
            using var poolCommand = _addPointsDataForNodeCommand.AcquireCommand()
                .WithCommandValue(ID, dataIndex)
                .WithCommandValue(DATA, data);
            poolCommand.Command.ExecuteNonQuery();
        }

        public void AddMetadata(string name, string value)
        {
            using var poolCommand = _addMetadataCommand.AcquireCommand()
                .WithCommandValue(PARAMETER, name)
                .WithCommandValue(VALUE, value);
            poolCommand.Command.ExecuteNonQuery();
        }

        public long GetDatabaseVersion()
        {
            return _version;
        }

        /// <summary>
        /// Commands are disposed before the connection they were built on.
        /// </summary>
        public void Dispose()
        {
            _addMetadataCommand.Dispose();
            _addNodeToHierarchyCommand.Dispose();
            _addPointsDataForNodeCommand.Dispose();
            _connection.Dispose();
        }

        /// <summary>
        /// The caller owns the returned transaction and must commit or roll it back;
        /// PointCloudStorage commits it in its Dispose.
        /// </summary>
        public DbTransaction BeginTransaction()
        {
            return _connection.BeginTransaction();
        }
    }
}
