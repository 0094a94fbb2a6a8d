/*
 * Common state and life cycle of every file archive operation. The constructor records the start
 * time and the New state, and a derived constructor starts CreateTaskAsync on a background task,
 * which runs the subclass's StartWorkAsync. Stop asks the work to end through the shared
 * cancellation source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public abstract class FileArchiveOperationBase : IFileArchiveOperation
    {
        protected readonly string _databaseName;
        protected readonly IDatabaseConnectionData _connectionData;
        protected readonly CancellationTokenSource _cts = new CancellationTokenSource();
        protected readonly IFileArchiveOperationLogger _logger;
        protected abstract Task StartWorkAsync();
        public DateTime StartTime { get; set; }

        public FileArchiveCheckOperationState State { get; set; }
        public FileArchiveMigrationDiagnostics MismatchDiagnostics { get; set; }

        public string Stage { get; set; }

        public long CheckedCount { get; set; }

        public long TotalCount { get; set; }

        public long ErrorsCount { get; set; }

        public Exception Error { get; set; }

        public string ResultFilePath { get; set; }

        public bool HasErrors { get; set; }

        protected FileArchiveOperationBase(string databaseName, IDatabaseConnectionData connectionData, IFileArchiveOperationLogger logger)
        {
            _databaseName = databaseName;
            _connectionData = connectionData;
            _logger = logger;
            // StartTime is taken in UTC at construction and passed with the database name to the
            // logger for each row and for the log file path.
            StartTime = DateTime.UtcNow;
            State = FileArchiveCheckOperationState.New;
            MismatchDiagnostics = FileArchiveMigrationDiagnostics.NoProblem;
        }

        protected async Task CreateTaskAsync()
        {
            try
            {
                await StartWorkAsync();
            }
            catch (Exception e)
            {
                // Any failure is kept in Error and the state is set to Error before rethrowing, so
                // callers reading the properties can see it.
                Error = e;
                State = FileArchiveCheckOperationState.Error;
                throw;
            }
        }

        public virtual void Stop()
        {
            // Only requests cancellation; the work stops at the next point where the token is
            // checked.
            _cts.Cancel();
        }
    }
}
