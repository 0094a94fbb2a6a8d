/*
 * Common base for long-running file archive operations. It holds the database name, connection
 * data and logger, and exposes progress and outcome through settable properties. Derived work runs
 * through CreateTaskAsync, which records a failure before rethrowing it. Stop requests
 * cancellation through a shared token source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public abstract class FileArchiveOperationBase : IFileArchiveOperation
    {
        protected readonly CancellationTokenSource _cts = new CancellationTokenSource();

        protected readonly string _databaseName;
        protected readonly IDatabaseConnectionData _connectionData;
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

        /// <summary>
        /// A new operation starts as NotStarted with no diagnostics; its start time is taken in UTC
        /// at construction rather than when the work begins.
        /// </summary>
        protected FileArchiveOperationBase(string databaseName, IDatabaseConnectionData connectionData, IFileArchiveOperationLogger logger)
        {
            _databaseName = databaseName;
            _connectionData = connectionData;
            _logger = logger;
            StartTime = DateTime.UtcNow;
            State = FileArchiveCheckOperationState.NotStarted;
            MismatchDiagnostics = FileArchiveMigrationDiagnostics.NoDiag;
        }

        protected async Task CreateTaskAsync()
        {
            try
            {
                await StartWorkAsync();
            }
            catch (Exception e)
            {
                // Failure state is set before rethrowing, so anyone polling these properties sees
                // CompletedWithError, while the original exception, with its stack, still reaches
                // the caller.
                Error = e;
                HasErrors = true;
                State = FileArchiveCheckOperationState.CompletedWithError;
                throw;
            }
        }

        public virtual void Stop()
        {
            // Cancellation is cooperative: it takes effect only where the derived work watches
            // this source's token.
            _cts.Cancel();
        }
    }
}
