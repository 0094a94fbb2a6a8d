using System;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Server.ExtendedLog;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The server's extended change log (051 ExtendedLog): each database's ObjectChangeLogger writes
    /// its file through a LogWriter of its own, and the writers share one queue.
    /// </summary>
    public sealed class ServerExtendedLogTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("pilot_extlog_").FullName;

        [Fact]
        public async Task A_stopped_database_leaves_the_others_logging_and_logs_again_once_started()
        {
            var first = new LogWriter(Path.Combine(_folder, "first.extlog"));
            var second = new LogWriter(Path.Combine(_folder, "second.extlog"));
            first.Dispose();
            second.Write(DateTime.UtcNow, new byte[] { 1 });
            second.Dispose();
            var restarted = new LogWriter(Path.Combine(_folder, "first.extlog"));
            restarted.Write(DateTime.UtcNow, new byte[] { 2 });
            restarted.Dispose();

            Assert.Equal(1, await CountRowsAsync("second.extlog"));
            Assert.Equal(1, await CountRowsAsync("first.extlog"));
        }

        /// <summary>
        /// The writes run on the log's own thread, so the rows are waited for.
        /// </summary>
        private async Task<long> CountRowsAsync(string name)
        {
            long count = 0;
            for (var i = 0; i < 50 && count == 0; i++)
            {
                await Task.Delay(100);
                using var connection = new SQLiteConnection($"Data Source={Path.Combine(_folder, name)}");
                connection.Open();
                using var command = new SQLiteCommand("SELECT COUNT(*) FROM [changes]", connection);
                count = (long)command.ExecuteScalar();
            }
            return count;
        }

        public void Dispose() => Directory.Delete(_folder, true);
    }
}
