/*
 * Creates a fresh SQLite index file and holds the single write transaction that every insert runs
 * in. ConnectWrite opens the file in WAL mode, turns synchronous writes off, begins the
 * transaction and creates the four tables, then returns the open connection to the caller. Dispose
 * later adds the search indexes, commits and vacuums. The connection and command are created in
 * the constructor. Nothing is committed unless Dispose runs while the transaction is open.
 */
using System;
using System.Data;
using System.Data.SQLite;
using log4net;

namespace Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex
{
    public class IndexDatabaseCreator : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(IndexDatabaseCreator));

        private readonly SQLiteConnection _connection;
        private readonly SQLiteCommand _command;
        /// <summary>
        /// Set by a successful Connect. Dispose uses it to tell whether there is data to index and
        /// commit.
        /// </summary>
        private SQLiteTransaction _transaction;

        public IndexDatabaseCreator()
        {
            _connection = new SQLiteConnection();
            _command = _connection.CreateCommand();
            _command.CommandType = CommandType.Text;
        }

        public SQLiteConnection ConnectWrite(string filePath, Guid modelPartId)
        {
            // The model part Guid is only checked for emptiness here; it plays no other part in
            // connecting.
            if (modelPartId == Guid.Empty)
                throw new ArgumentException("modelPartId could not be Guid.Empty");

            return Connect(filePath);
        }

        private SQLiteConnection Connect(string filePath)
        {
            try
            {
                var builder = GetWriterConnectionStringBuilder(filePath);
                _connection.ConnectionString = builder.ConnectionString;
                _connection.Open();

                // Synchronous writes are turned off before the transaction starts. This trades
                // durability on a crash for bulk insert speed.
                PragmaSyncOff();

                _transaction = _connection.BeginTransaction();
                // The schema script uses plain CREATE TABLE, so a file that already holds these
                // tables makes this step throw and the connect fails.
                CreateSchema();

                return _connection;
            }
            catch (Exception e)
            {
                // Any failure is logged, and the partial transaction, the command and the
                // connection are released. Only the message is rethrown, as an SQLiteException, so
                // the original exception type and stack trace are lost.
                Logger.Fatal(nameof(Connect), e);
                _transaction?.Dispose();
                _transaction = null;
                _command.Dispose();
                _connection.Dispose();

                throw new SQLiteException(e.Message);
            }
            
        }

        /// <summary>
        /// Writer settings: 4096-byte pages, a cache size of 10000 and write-ahead logging.
        /// SetDefaults is false, so the provider's default connection settings are not applied.
        /// </summary>
        public static SQLiteConnectionStringBuilder GetWriterConnectionStringBuilder(string dataSource)
        {
            var builder = new SQLiteConnectionStringBuilder
            {
                ReadOnly = false,
                PageSize = 4096,
                CacheSize = 10000,
                JournalMode = SQLiteJournalModeEnum.Wal,
                SetDefaults = false,
                DataSource = dataSource
            };
            return builder;
        }

        private void PragmaSyncOff()
        {
            _command.CommandText = "PRAGMA synchronous = OFF;";
            _command.ExecuteNonQuery();
        }

        private void CreateSchema()
        {
            _command.CommandText = CreateDatabaseScript;
            _command.ExecuteNonQuery();
        }

        private void CreateIndexes()
        {
            _command.CommandText = CreateIndexesScript;
            _command.ExecuteNonQuery();
        }

        private void VacuumDataBase()
        {
            _command.CommandText = "VACUUM";
            _command.ExecuteNonQuery();
        }

        /// <summary>
        /// The indexes are built inside the transaction after all rows are inserted, and then the
        /// transaction is committed. VACUUM runs only after the commit because SQLite rejects
        /// VACUUM inside a transaction. If Connect never succeeded, only the command and connection
        /// are released.
        /// </summary>
        public void Dispose()
        {
            if (_transaction != null)
            {
                CreateIndexes();
                _transaction.Commit();
                _transaction.Dispose();
                VacuumDataBase();
            }
            _command.Dispose();
            _connection?.Dispose();
        }

        /// <summary>
        /// property_values has one nullable column per value type. A typed row fills only the
        /// column for its type plus is_empty, which defaults to 0.
        /// </summary>
        private string CreateDatabaseScript => @"
CREATE TABLE [element_ids] (
    [id] INTEGER PRIMARY KEY,
    [element_guid] UNIQUEIDENTIFIER NOT NULL UNIQUE
);

CREATE TABLE [names] (
    [id] INTEGER PRIMARY KEY,
    [name] TEXT NOT NULL UNIQUE
);

CREATE TABLE [categories] (
    [id] INTEGER PRIMARY KEY,
    [category] TEXT NOT NULL UNIQUE
);


CREATE TABLE [property_values] (
    [element_id] INTEGER NOT NULL REFERENCES element_ids(id),
    [name_id] INTEGER NOT NULL REFERENCES names(id),
    [category_id] INTEGER NOT NULL REFERENCES categories(id),
    [string] TEXT,
    [boolean] TINYINT,
    [long] BIGINT,
    [double] REAL,
    [datetime] BIGINT,
    [guid] UNIQUEIDENTIFIER,
    [is_empty] TINYINT NOT NULL DEFAULT 0
);";

        /// <summary>
        /// The value indexes are partial and cover only rows where that typed column is set. The
        /// last index is composite, on name_id then element_id.
        /// </summary>
        private string CreateIndexesScript => @"    
CREATE INDEX IF NOT EXISTS [index_name_id] ON [property_values]([name_id]);
CREATE INDEX IF NOT EXISTS [index_category_id] ON [property_values]([category_id]);
CREATE INDEX IF NOT EXISTS [index_str_value] ON [property_values]([string]) WHERE string IS NOT NULL;
CREATE INDEX IF NOT EXISTS [index_boolean_value] ON [property_values]([boolean]) WHERE boolean IS NOT NULL;
CREATE INDEX IF NOT EXISTS [index_long_value] ON [property_values]([long]) WHERE long IS NOT NULL;
CREATE INDEX IF NOT EXISTS [index_double_value] ON [property_values]([double]) WHERE double IS NOT NULL;
CREATE INDEX IF NOT EXISTS [index_date_value] ON [property_values]([datetime]) WHERE datetime IS NOT NULL;
CREATE INDEX IF NOT EXISTS [index_guid_value] ON [property_values]([guid]) WHERE guid IS NOT NULL;
CREATE INDEX IF NOT EXISTS [index_empty_flag] ON [property_values]([is_empty]);
CREATE INDEX IF NOT EXISTS [index_name_id_element_id] ON [property_values]([name_id], [element_id]);";
    }
}
