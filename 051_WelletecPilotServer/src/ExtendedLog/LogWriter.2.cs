/*
 * Appends serialized log entries to a SQLite file, one row per entry, off the caller's thread.
 * Each LogWriter owns a connection in WAL mode and one reusable insert command. Write and Dispose
 * only queue actions onto a process-wide queue drained by one thread, so the database work runs
 * there in order. A static count of open writers decides when that queue and thread are created
 * and when the queue is completed.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Data;
using System.Data.SQLite;
using log4net;

namespace Welletec.Pilot.Server.ExtendedLog
{
    class LogWriter : ILogWriter
    {
        /// <summary>
        /// This script runs only when the file has no tables at all. The table has no unique key,
        /// so the REPLACE in Updater inserts a new row every time, even for equal start values.
        /// </summary>
        private const string CREATE_DATABASE_SCRIPT = @"
CREATE TABLE [changes] (
    [start] INTEGER,    
    [args] BLOB
);";

        /// <summary>
        /// Static: one queue and one thread serve every open LogWriter in the process.
        /// </summary>
        private static BlockingCollection<Action> Actions;
        private readonly SQLiteConnection _connection;
        private readonly Updater _updater;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LogWriter));
        private static readonly object WritersLock = new object();
        private static int _openWriters;

        /// <summary>
        /// The first writer, and the first after the last one was disposed, starts the queue and
        /// its thread. The thread is not a background thread, so it can keep the process alive
        /// while the queue stays open.
        /// </summary>
        public LogWriter(string logFilePath)
        {
            // The connection and schema are set up on the calling thread, before the writer joins
            // the shared queue.
            _connection = OpenConnection(logFilePath);
            _updater = new Updater(_connection);
            lock (WritersLock)
            {
                if (_openWriters++ == 0)
                {
                    var actions = Actions = new BlockingCollection<Action>();
                    // The thread captures the local queue, so it keeps draining its own queue even
                    // after a later writer replaces the static field with a new one.
                    new Thread(() => Processing(actions)).Start();
                }
            }
        }

        private SQLiteConnection OpenConnection(string logFilePath)
        {
            var conn = new SQLiteConnection();
            var sb = new SQLiteConnectionStringBuilder
            {
                DataSource = logFilePath,
                PageSize = 4096,
                CacheSize = 10000,
                JournalMode = SQLiteJournalModeEnum.Wal,
                SetDefaults = false
            };
            conn.ConnectionString = sb.ConnectionString;
            conn.Open();
            if (!HasSchema(conn))
                ApplySchema(CREATE_DATABASE_SCRIPT, conn);
            return conn;
        }

        /// <summary>
        /// Runs until the queue is completed and empty. An action that throws is logged at debug
        /// level and the loop moves on to the next.
        /// </summary>
        private static void Processing(BlockingCollection<Action> actions)
        {
            foreach (var action in actions.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Logger.Debug(e);
                }
            }
        }

        public void Write(DateTime start, byte[] args)
        {   
            Enqueue(() =>
            {
                _updater.Add(start, args);
            });
        }

        private static bool HasSchema(SQLiteConnection connection)
        {
            using (var schema = connection.GetSchema("Tables"))
            {
                // Any table counts. A new empty file has 0 rows here and gets the script, while a
                // file holding some other table gets none.
                return schema.Rows.Count > 0;
            }
        }

        private static void ApplySchema(string databaseScript, SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand(databaseScript, connection))
            {
                command.CommandType = CommandType.Text;
                command.ExecuteNonQuery();
            }
        }

        private void Enqueue(Action action)
        {
            try
            {
                // Add throws once CompleteAdding has run, and the action is then only logged and
                // dropped.
                Actions.Add(action);
            }
            catch (Exception e)
            {
                Logger.Debug(e);
            }
        }

        /// <summary>
        /// The close runs on the queue after every earlier write; the shared queue is completed
        /// only when the last open writer is disposed.
        /// </summary>
        public void Dispose()
        {           
            // Queued before the count drops, so the close is accepted and runs after this writer's
            // earlier writes.
            Enqueue(() =>
            {
                _updater.Dispose();
                _connection.Close();
            });
            lock (WritersLock)
            {
                if (--_openWriters == 0)
                    Actions.CompleteAdding();
            }
        }

        private class Updater : IDisposable
        {
            private readonly SQLiteCommand _command;
            private readonly SQLiteParameter _paramStart;
            private readonly SQLiteParameter _paramArgs;

            public Updater(SQLiteConnection connection)
            {
                // One command and two parameters serve every row. The reuse works because all Add
                // calls run one after another on the queue thread.
                _command = new SQLiteCommand(connection) {CommandText = "REPLACE INTO [changes] (start, args) VALUES (?, ?)"};
                _paramStart = new SQLiteParameter { DbType = DbType.UInt64 };
                _paramArgs = new SQLiteParameter { DbType = DbType.Binary };
                _command.Parameters.Add(_paramStart);
                _command.Parameters.Add(_paramArgs);
            }

            public void Add(DateTime start, byte[] args)
            {
                // Stored as DateTime ticks, in 100-nanosecond units since 0001-01-01, so an event
                // one second later gets a value 10,000,000 higher.
                _paramStart.Value = start.Ticks;
                _paramArgs.Value = args;
                _command.ExecuteNonQuery();
            }

            public void Dispose()
            {
                _command.Dispose();
            }
        }
    }    
}
