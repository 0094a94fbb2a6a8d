/*
 * Records outgoing calls in a SQLite table, one row per call, holding a kind code, the request
 * bytes, the answer, the elapsed milliseconds and the serialized exception. One prepared INSERT
 * with five positional parameters is reused for every row under a lock on that command. A single
 * transaction opened in the constructor stays open for the recorder's whole life and is committed
 * only in Dispose, so rows written before then are not committed to the file.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Text;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage.CallRecorder
{
    public class CallRecorder : IDisposable
    {
        /// <summary>
        /// The script has no IF NOT EXISTS, so the constructor expects a file that does not already
        /// hold a calls table.
        /// </summary>
        private const string CREATE_DATABASE_SCRIPT = @"
CREATE TABLE [calls] (
    [kind] INTEGER,    
    [data] BLOB,
    [answer] BLOB,
    [time_elapsed] INTEGER,
    [exception] BLOB
);";

        private readonly SQLiteConnection _connection;
        private readonly SQLiteTransaction _transaction;

        private readonly SQLiteCommand _updateCommand;

        /// <summary>
        /// Parameters are bound by position, in the order they are added below, to the five ?
        /// markers.
        /// </summary>
        private readonly SQLiteParameter _kindParameter;
        private readonly SQLiteParameter _dataParameter;
        private readonly SQLiteParameter _answerDataParameter;
        private readonly SQLiteParameter _timeElapsedParameter;
        private readonly SQLiteParameter _exceptionParameter;

        /// <summary>
        /// Once true, the Save methods return without writing and Dispose does nothing.
        /// </summary>
        private bool _isDisposed;

        public CallRecorder(string filePath)
        {
            _connection = OpenConnection(filePath);

            _kindParameter = new SQLiteParameter(DbType.Int32);
            _dataParameter = new SQLiteParameter(DbType.Binary);
            _answerDataParameter = new SQLiteParameter(DbType.Binary);
            _timeElapsedParameter = new SQLiteParameter(DbType.Int32);
            _exceptionParameter = new SQLiteParameter(DbType.Binary);

            _updateCommand = new SQLiteCommand(_connection)
            {
                CommandText = "INSERT INTO [calls] (kind, data, answer, time_elapsed, exception) VALUES (?, ?, ?, ?, ?)"
            };
            _updateCommand.Parameters.Add(_kindParameter);
            _updateCommand.Parameters.Add(_dataParameter);
            _updateCommand.Parameters.Add(_answerDataParameter);
            _updateCommand.Parameters.Add(_timeElapsedParameter);
            _updateCommand.Parameters.Add(_exceptionParameter);

            _transaction = _connection.BeginTransaction();
        }

        /// <summary>
        /// The kind codes are 0 for SaveGet, 1 for SaveCall and 2 for SaveCallAsync. Here the
        /// request text is stored as UTF-8 bytes.
        /// </summary>
        public void SaveGet(string data, byte[] answerData, int timeElapsedMilliseconds, byte[] exceptionData)
        {
            if (_isDisposed)
                return;

            // The lock stops one caller's five parameter values from mixing with another caller's
            // before the insert runs.
            lock (_updateCommand)
            {
                _kindParameter.Value = 0;
                _dataParameter.Value = Encoding.UTF8.GetBytes(data);
                _answerDataParameter.Value = answerData;
                _timeElapsedParameter.Value = timeElapsedMilliseconds;
                _exceptionParameter.Value = exceptionData;

                _updateCommand.ExecuteNonQuery();
            }
        }

        public void SaveCall(ICallData data, byte[] answerData, int timeElapsedMilliseconds, byte[] exceptionData)
        {
            if (_isDisposed)
                return;

            lock (_updateCommand)
            {
                _kindParameter.Value = 1;
                // Kind 1 stores the bytes that the call data itself produces.
                _dataParameter.Value = data.GetBytes();
                _answerDataParameter.Value = answerData;
                _timeElapsedParameter.Value = timeElapsedMilliseconds;
                _exceptionParameter.Value = exceptionData;

                _updateCommand.ExecuteNonQuery();
            }
        }

        public void SaveCallAsync(ICallData data, byte[] answerData, int timeElapsedMilliseconds, byte[] exceptionData)
        {
            if (_isDisposed)
                return;

            lock (_updateCommand)
            {
                // Kind 2 is what CallRecorderAggregator writes for every asynchronous call.
                _kindParameter.Value = 2;
                _dataParameter.Value = data.GetBytes();
                _answerDataParameter.Value = answerData;
                _timeElapsedParameter.Value = timeElapsedMilliseconds;
                _exceptionParameter.Value = exceptionData;

                _updateCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Opens the file in WAL journal mode with 4096-byte pages and a cache of 10000 pages, then
        /// creates the calls table.
        /// </summary>
        private SQLiteConnection OpenConnection(string filePath)
        {
            var connection = new SQLiteConnection();
            var connectionStringBuilder = new SQLiteConnectionStringBuilder
            {
                DataSource = filePath,
                PageSize = 4096,
                CacheSize = 10000,
                JournalMode = SQLiteJournalModeEnum.Wal,
                SetDefaults = false
            };

            connection.ConnectionString = connectionStringBuilder.ConnectionString;
            connection.Open();

            ApplySchema(CREATE_DATABASE_SCRIPT, connection);

            return connection;
        }

        private static void ApplySchema(string databaseScript, SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand(databaseScript, connection))
            {
                command.CommandType = CommandType.Text;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Commits the long-lived transaction first so that every recorded row reaches the file. It
        /// then disposes the command under the same lock the Save methods take, and disposes the
        /// connection last.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            _transaction.Commit();
            _transaction.Dispose();

            lock (_updateCommand)
            {
                _updateCommand.Dispose();
            }

            _connection.Dispose();

            _isDisposed = true;
        }
    }
}
