/*
 * Appends binary log records with their timestamps to a SQLite file, doing the database writes off
 * the caller's thread. The constructor opens the file and creates the changes table if the file
 * has no tables. Write and Dispose only queue work onto the shared queue, which a dedicated thread
 * runs one action at a time. A static count of open writers decides when that queue and thread are
 * started, and when the queue is completed so the thread can end.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.SQLite;
using System.Threading;
using log4net;

namespace Welletec.Pilot.Server.ExtendedLog
{
    internal class LogWriter : ILogWriter
    {
        /// <summary>
        /// Rows have no key. start holds DateTime ticks and args holds the caller's serialized
        /// bytes.
        /// </summary>
        private const string CREATE_DATABASE_SCRIPT = @"
CREATE TABLE [changes] (
    [start] INTEGER,    
    [args] BLOB
);";

        /// <summary>
        /// One queue and one thread serve every open LogWriter in the process. All SQLite work
        /// therefore runs on that single thread, in the order it was queued.
        /// </summary>
        private static BlockingCollection<Action> Actions;
        /// <summary>
        /// Opened on the constructing thread. After that it is used only by actions run on the
        /// processing thread.
        /// </summary>
        private readonly SQLiteConnection _connection;
        private readonly Updater _updater;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LogWriter));
        private static readonly object WritersLock = new object();
        /// <summary>
        /// Guarded by WritersLock. It counts the writers constructed and not yet disposed.
        /// </summary>
        private static int _openWriters;

        public LogWriter(string logFilePath)
        {
            _connection = OpenConnection(logFilePath);
            _updater = new Updater(_connection);
            lock (WritersLock)
            {
                // The first writer, and the first after the last one was disposed, starts the
                // queue and its thread.
                if (_openWriters++ == 0)
                {
                    // The thread captures the local collection, not the static field, so when a
                    // later writer replaces Actions the old thread keeps draining its own
                    // completed queue until that queue is empty. Example: open A and B (count 2);
                    // dispose both (count 0, queue completed, thread ends); open C (count 1, new
                    // queue and new thread).
                    var actions = Actions = new BlockingCollection<Action>();
                    // A new Thread is a foreground thread by default, so it keeps the process
                    // alive until CompleteAdding lets GetConsumingEnumerable end.
                    new Thread(() => Processing(actions)).Start();
                }
            }
        }

        private SQLiteConnection OpenConnection(string logFilePath)
        {
            var connection = new SQLiteConnection();
            var sb = new SQLiteConnectionStringBuilder
            {
                DataSource = logFilePath,
                PageSize = 4096,
                CacheSize = 10000,
                JournalMode = SQLiteJournalModeEnum.Wal,
                SetDefaults = false
            };
            connection.ConnectionString = sb.ConnectionString;
            connection.Open();

            // Any existing table counts as the schema being present, so only a file without tables
            // gets the changes table.
            var hasSchema = HasSchema(connection);
            if (!hasSchema)
                ApplySchema(CREATE_DATABASE_SCRIPT, connection);
            return connection;
        }

        private static void Processing(BlockingCollection<Action> actions)
        {
            // Blocks while the queue is empty. It ends only after CompleteAdding has been called
            // and every queued action has run.
            foreach (var action in actions.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // A failing action is logged at Debug level and skipped, so later writes still
                    // run.
                    Logger.Debug(ex);
                }
            }
        }

        public void Write(DateTime start, byte[] args)
        {
            // The array is captured by reference and read only when the action runs, so the caller
            // must not change it afterwards.
            Enqueue(() => _updater.Add(start, args));
        }

        private static bool HasSchema(SQLiteConnection connection)
        {
            using (var dataTable = connection.GetSchema("Tables"))
            {
                return dataTable.Rows.Count > 0;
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
                // Add throws once the queue has been completed. That exception is logged at Debug
                // level and the action is dropped.
                Actions.Add(action);
            }
            catch (Exception e)
            {
                Logger.Debug(e);
            }
        }

        public void Dispose()
        {
            // Queued before the count drops, so closing runs on the processing thread after every
            // write this writer queued earlier.
            Enqueue(() =>
            {
                _updater.Dispose();
                _connection.Close();
            });
            lock (WritersLock)
            {
                // Only the last open writer completes the queue. Earlier ones leave it running for
                // the writers still open.
                if (--_openWriters == 0)
                    Actions.CompleteAdding();
            }
        }

        /// <summary>
        /// Holds one prepared REPLACE command whose two parameters are overwritten for each row.
        /// Reusing them depends on Add calls never overlapping, and the single processing thread
        /// provides that.
        /// </summary>
        private class Updater : IDisposable
        {
            private readonly SQLiteCommand _command;
            private readonly SQLiteParameter _paramStart;
            private readonly SQLiteParameter _paramArgs;

            public Updater(SQLiteConnection connection)
            {
                _command = new SQLiteCommand(connection)
                    { CommandText = "REPLACE INTO [changes] (start, args) VALUES (?, ?)" };

                _paramStart = new SQLiteParameter { DbType = DbType.UInt64 };
                _paramArgs = new SQLiteParameter { DbType = DbType.Binary };
                _command.Parameters.Add(_paramStart);
                _command.Parameters.Add(_paramArgs);
            }

            public void Add(DateTime start, byte[] args)
            {
                // Stored as the tick count of the DateTime as passed: 100-nanosecond units since
                // 0001-01-01, with no conversion between local time and UTC.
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
