/*
 * Runs database backups and file-archive maintenance jobs one at a time on a single background
 * thread fed by a blocking queue. Public entry points check their arguments on the caller's thread
 * and report rejections straight to the failure callback. Otherwise they wrap the work in a named
 * action and add it to the queue. Archive jobs build an operation through a factory, start it in
 * the shared operations pool, and poll the pool until it completes, relaying progress text. When
 * snapshots are enabled, a daily timer queues a backup of every database, and Dispose stops the
 * timer, posts a null sentinel and waits for the worker thread to finish.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Journal.DAL;
using Welletec.Pilot.Server.FileArchiveChecker;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using log4net;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Owns the worker thread and the queue for its whole lifetime. Dispose must be called to stop
    /// the thread, though as a background thread it does not keep the process alive.
    /// </summary>
    public class BackupLongRunningProcesses : IBackupLongRunningProcesses, IDisposable
    {
        /// <summary>
        /// Result texts for a verify job; the failure text is followed directly by the report file
        /// path.
        /// </summary>
        private const string FA_CONSISTENCY_SUCCESS = "No errors found";
        private const string FA_CONSISTENCY_FAILED = "errors are found, report file is ";
        /// <summary>
        /// Format strings where {0} is the operation's matched file count and {1} its total size.
        /// </summary>
        private const string MIGRATION_ANALYSIS_MESSAGE_SUFFIX = "{0} files will be transferred between file archives with total size {1}";
        private const string MIGRATION_MESSAGE_SUFFIX = "{0} files are transferred between file archives with total size {1}";
        private const string CLEANUP_MESSAGE_SUFFIX = "{0} files are moved from the file archive";
        /// <summary>
        /// Shown as progress while the operation has not yet reported a total count, when no
        /// percentage can be computed.
        /// </summary>
        private const string PRECALC_MESSAGE = "Preliminary parameters computation";
        
        private readonly IServerStorageFactory _serverStorageFactory;
        private readonly IDatabaseManager _databaseManager;
        private readonly IDatabasesConfiguration _dbConfig;
        private readonly IFileArchiveOperationsPool _fileArchiveOperationsPool;
        /// <summary>
        /// Pending actions, consumed only by the worker thread; a null entry is the stop sentinel
        /// added by Dispose.
        /// </summary>
        private readonly BlockingCollection<LongRunningAction> _queue = new BlockingCollection<LongRunningAction>();
        private readonly Thread _thread;
        /// <summary>
        /// Null when snapshots are disabled, which is why Dispose uses a null-conditional call.
        /// </summary>
        private readonly Timer _scheduler;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(IBackupLongRunningProcesses));

        public BackupLongRunningProcesses(IDatabaseManager databaseManager, IDatabasesConfiguration databasesConfiguration, 
            IFileArchiveOperationsPool faOpsPool, IServerStorageFactory serverStorageFactory)
        {
            _serverStorageFactory = serverStorageFactory;
            _databaseManager = databaseManager ?? throw new ArgumentNullException(nameof(databaseManager));
            _dbConfig = databasesConfiguration ?? throw new ArgumentNullException(nameof(databasesConfiguration));
            _fileArchiveOperationsPool = faOpsPool;
            // The thread starts before the timer is created, so it is already waiting when the
            // first scheduled backup is queued.
            _thread = new Thread(Processing) { IsBackground = true, Name = GetType().Name };
            _thread.Start();
            if (databasesConfiguration.Configuration.IsSnapshotEnabled)
            {
                // Delay until 23:59:59 today. For example, at 18:30:00 the first run is 5 h 29 min
                // 59 s away, after which the timer repeats every 24 hours.
                var dueTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59) - DateTime.Now;
                _scheduler = new Timer(DoBackup, null, dueTime, TimeSpan.FromHours(24));
            }
        }

        /// <summary>
        /// Worker loop that runs queued actions strictly in order, one at a time. A failing action
        /// is logged and the loop moves on, so one bad job does not stop later ones.
        /// </summary>
        private void Processing()
        {
            while (true)
            {
                try
                {
                    // Blocks until an item arrives, and throws InvalidOperationException once
                    // adding is completed and the queue is empty.
                    var item = _queue.Take();
                    // Null is the sentinel from Dispose; actions queued before it still run first.
                    if (item == null) 
                        break;
                    item.Action.Invoke();
                }
                catch (InvalidOperationException) when (_queue.IsCompleted) { break; }
                catch (Exception e)
                {
                    Logger.Info("LongRunningProcesses failed with exception", e);
                }
            }
        }

        /// <summary>
        /// Order matters here. Disposing the timer stops further scheduled callbacks, the sentinel
        /// lets the worker leave its blocking Take, and CompleteAdding makes any later Add throw.
        /// Join waits for every action queued earlier, so Dispose can block for as long as they
        /// take.
        /// </summary>
        public void Dispose()
        {
            _scheduler?.Dispose();
            _queue.Add(null);
            _queue.CompleteAdding();
            _thread.Join();
        }

        /// <summary>
        /// Counts only waiting actions. The one currently running has already been taken, so this
        /// can be true while a job is still executing.
        /// </summary>
        public bool IsEmpty => _queue.Count == 0;

        public bool IsActionInProcess(string name)
        {
            // Scans a snapshot of the waiting actions by name, ignoring case, and skips the
            // Dispose sentinel. Like IsEmpty, it does not see the action currently running.
            return _queue.ToArray().Any(action => action != null && action.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Places backups in a snapshot folder beside the database file, creating the folder if
        /// needed. For example, connection data D:\data\main.db with suffix .backup3 gives
        /// D:\data\snapshot\main.db.backup3.
        /// </summary>
        public string ComposeBackupDestination(string database, string suffix)
        {
            var dbCData = _dbConfig.GetDatabaseConnectionData(database);
            var origDbDirname = Path.GetDirectoryName(dbCData.ConnectionData);
            // GetDirectoryName returns null for a root path, so such connection data is rejected
            // with an IOException.
            if(origDbDirname == null)
                throw new IOException("Database path " + dbCData.ConnectionData + " is incorrect");
            var backupDir = Path.Combine(origDbDirname, "snapshot");
            Directory.CreateDirectory(backupDir);
            return Path.Combine(backupDir, Path.GetFileName(dbCData.ConnectionData) + suffix);
        }

        /// <summary>
        /// Timer callback; the state argument is unused. The work is queued rather than done here,
        /// so backups never run alongside other queued jobs.
        /// </summary>
        public void DoBackup(object state)
        {
            _queue.Add(new LongRunningAction("DoBackup", () =>
            {
                foreach (var database in _databaseManager.GetDatabaseNames())
                {
                    // DayOfWeek runs from 0 for Sunday to 6, so scheduled backups cycle through
                    // seven file names, one per weekday; a Wednesday run writes .backup3.
                    var backupNumber = (int)DateTime.Now.DayOfWeek;
                    string dest = this.ComposeBackupDestination(database, $".backup{backupNumber}");
                    // Scheduled backups include the messages database but not the journal
                    // database, and a failure is only logged inside DoBackupInternal.
                    DoBackupInternal(database, dest, true, false);
                }
            }));
        }

        /// <summary>
        /// Manual backup that rejects an unknown database at once. Otherwise it queues the work,
        /// and both callbacks are invoked later from the worker thread.
        /// </summary>
        public void DoBackup(string databaseName, string destination, Action completeAction, Action<string> failedAction,
                             bool backupMessages, bool backupJournal)
        {
            if (_dbConfig.GetDatabaseId(databaseName) == Guid.Empty)
            {
                failedAction.Invoke("Database was not found");
                return;
            }

            _queue.Add(new LongRunningAction("DoBackup", () =>
            {
                if (DoBackupInternal(databaseName, destination, backupMessages, backupJournal))
                    completeAction.Invoke();
                else
                    failedAction.Invoke("Backup failed");
            }));
        }

        /// <summary>
        /// Backs up the main database and, on request, the messages and journal databases, to paths
        /// derived from backupFilePath. Any exception is logged and turned into false, giving
        /// callers a single success flag. Files already written before the failure are left in
        /// place.
        /// </summary>
        private  bool DoBackupInternal(string database, string backupFilePath, bool backupMessages, bool backupJournal)
        {
            try
            {
                var dbCData = _dbConfig.GetDatabaseConnectionData(database);
                var origDatabaseFile = dbCData.ConnectionData;

                var origMessagesFile = DatabaseSettings.GetMessagesDatabaseFilename(origDatabaseFile);
                var origJournalFile = DatabaseSettings.GetJournalDatabaseFilename(origDatabaseFile);

                var path = Path.GetDirectoryName(backupFilePath);
                // Only the directory part is created; an empty directory part means a relative
                // file name and needs nothing.
                if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // The main database is read through a ServerStorageReader built over a reader of
                // the journal file; both are released when the block ends.
                using (var reader = new ServerStorageReader(origDatabaseFile, new JournalStorageReader(DatabaseSettings.GetJournalDatabaseFilename(origDatabaseFile), true)))
                {
                    Logger.InfoFormat("DoBackup: {0} is going to backup to {1}", dbCData, backupFilePath);

                    reader.BackupDatabase(backupFilePath);

                    Logger.InfoFormat("DoBackup: {0} is backuped", database);
                }

                if (backupMessages)
                {
                    using (var msgStorage = new MessagesStorage(origMessagesFile))
                    {
                        // Inserts "messages" before the extension, because ChangeExtension
                        // supplies the leading dot; for example, C:\b\main.backup3 becomes
                        // C:\b\main.messages.backup3.
                        var backupMessagesPath = Path.ChangeExtension(backupFilePath, $"messages{Path.GetExtension(backupFilePath)}");
                        Logger.InfoFormat("DoBackup messages db: {0} is going to backup to {1}",
                            origMessagesFile, backupMessagesPath);
                        msgStorage.BackupDatabase(backupMessagesPath);
                        Logger.InfoFormat("DoBackup messages db: {0} is backuped", database);
                    }
                }

                if (backupJournal)
                {
                    using (var journStorage = new JournalStorage(origJournalFile))
                    {
                        // Same naming as the messages copy, so main.backup3 becomes
                        // main.journal.backup3.
                        var backupJournalPath = Path.ChangeExtension(backupFilePath, $"journal{Path.GetExtension(backupFilePath)}");
                        Logger.InfoFormat("DoBackup journal db: {0} is going to backup to {1}",
                            origJournalFile, backupJournalPath);
                        journStorage.BackupDatabase(backupJournalPath);
                        Logger.InfoFormat("DoBackup journal db: {0} is backuped", database);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Error("DoBackup", e);
                return false;
            }
        }

        /// <summary>
        /// Checks archive consistency. Rejections are reported synchronously, while the check
        /// itself runs on the worker thread, and its result text names the report file when errors
        /// were found.
        /// </summary>
        public void DoVerifyFileArchive(string databaseName, Action<string> completeAction, Action<string> failedAction, Action<string> progressAction)
        {
            if (_dbConfig.GetDatabaseId(databaseName) == Guid.Empty)
            {
                failedAction.Invoke("Database was not found");
                return;
            }

            // Only an operation already Running in the pool for this database counts; requests
            // still waiting in the queue are not seen here.
            if (OperationIsActive(databaseName))
            {
                failedAction.Invoke("Database is currently busy with another operation");
                return; 
            }

            Enqueue("DoVerifyFileArchive", completeAction, failedAction, () =>
            {
                var op = Do(databaseName, progressAction, 
                    (f, file) => f.GetCheckOperation(databaseName, _dbConfig.GetDatabaseConnectionData(databaseName), false, false));

                return op.HasErrors ? FA_CONSISTENCY_FAILED + op.ResultFilePath : FA_CONSISTENCY_SUCCESS;
            });
        }

        /// <summary>
        /// Queues a cleaning operation that is given destinationFolder. The folder must exist when
        /// the request arrives, and the result reports the operation's matched count.
        /// </summary>
        public void DoCleanup(string databaseName, string destinationFolder, Action<string> completeAction, Action<string> failedAction, Action<string> progressAction)
        {
            if (_dbConfig.GetDatabaseId(databaseName) == Guid.Empty)
            {
                failedAction.Invoke("Database was not found");
                return;
            }

            if (!Directory.Exists(destinationFolder))
            {
                failedAction.Invoke("Destination folder does not exist");
                return;
            }

            if (OperationIsActive(databaseName))
            {
                failedAction.Invoke("Database is currently busy with another operation");
                return; 
            }

            Enqueue("DoCleanup", completeAction, failedAction, () =>
            {
                // The cast to the migration interface gives access to MatchedCount; if it throws,
                // Enqueue catches the exception and reports failure.
                var op = (IFileArchiveMigrationOperation)Do(databaseName, progressAction, 
                    (f, file) => f.GetCleaningOperation(databaseName, _dbConfig.GetDatabaseConnectionData(databaseName), destinationFolder));

                return String.Format(CLEANUP_MESSAGE_SUFFIX, op.MatchedCount);
            });
        }

        /// <summary>
        /// Validates in order: database, busy state, source and destination archive names, version
        /// filter, then both dates. The first problem is reported through failedAction. Archive ids
        /// are resolved before queueing, so the queued job works with ids rather than names.
        /// </summary>
        public async Task DoMigrationAsync(
            string databaseName, string sourceFaName, string destFaName, string docVersion, string dateFrom, string dateTo,
            string fileMask, Guid parentObjectId, Action<string> completeAction, Action<string> failedAction, Action<string> progressAction)
        {
            if (_dbConfig.GetDatabaseId(databaseName) == Guid.Empty)
            {
                failedAction.Invoke("Database was not found");
                return;
            }

            if (OperationIsActive(databaseName))
            {
                failedAction.Invoke("Database is currently busy with another operation");
                return; 
            }

            var database = _databaseManager.GetDatabase(databaseName);
            var factory = new DatabaseLogicFactory(_dbConfig);
            var dbObjectsLogic = factory.Create(database);
            var fileArchivesInfo = await dbObjectsLogic.GetFileArchivesInfoAsync();
            // Names match ignoring case; if several archives match, the first one in the list is
            // taken.
            var sourceFa = fileArchivesInfo.FirstOrDefault(fai => fai.Name.Equals(sourceFaName, StringComparison.InvariantCultureIgnoreCase));
            var destFa   = fileArchivesInfo.FirstOrDefault(fai => fai.Name.Equals(destFaName, StringComparison.InvariantCultureIgnoreCase));

            if (sourceFa == null)
            {
                failedAction.Invoke("Migration failed: Unknown name of the source file archive [" + sourceFaName + "]");
                return;
            }

            if (destFa == null)
            {
                failedAction.Invoke("Migration failed: Unknown name of the destination file archive [" + destFaName + "]");
                return;
            }

            // Exactly one of these flags is true for an accepted value. The operation receives
            // only allVersions and onlyActual, so "nonactual" reaches it as both false.
            var allVersions     = docVersion.Equals("all", StringComparison.CurrentCultureIgnoreCase);
            var onlyActual      = docVersion.Equals("actual", StringComparison.CurrentCultureIgnoreCase);
            var onlyNonactual   = docVersion.Equals("nonactual", StringComparison.CurrentCultureIgnoreCase);

            if (!allVersions && !onlyActual && !onlyNonactual)
            {
                failedAction.Invoke("Migration failed: Unknown value of the document version parameter [" + docVersion + "]");
                return;
            }

            // Both dates are parsed with the server's current culture, so the same text can mean
            // different days under different locale settings.
            if (!DateTime.TryParse(dateFrom, CultureInfo.CurrentCulture, DateTimeStyles.None, out var from))
            {
                failedAction.Invoke("Migration failed: Unparseable value of the {from date} parameter [" + dateFrom + "]");
                return;
            }

            if (!DateTime.TryParse(dateTo, CultureInfo.CurrentCulture, DateTimeStyles.None, out var to))
            {
                failedAction.Invoke("Migration failed: Unparseable value of the {to date} parameter [" + dateTo + "]");
                return;
            }
            
            Enqueue("DoMigration", completeAction, failedAction, () =>
            {
                Logger.InfoFormat("DoMigration: {0} is going to migrate files from {1} to {2}", databaseName, sourceFaName, destFaName);

                // The storage pool is fetched when the job runs, not when it was requested.
                var serverPool = _databaseManager.GetDatabase(databaseName).ServerStoragePool;
                var op = (IFileArchiveMigrationOperation)Do(databaseName, progressAction,
                                                            (f, file) => f.GetMigrationOperation(databaseName, _dbConfig.GetDatabaseConnectionData(databaseName), serverPool,
                                                                                                 sourceFa.Id, destFa.Id, from, to, allVersions, onlyActual, fileMask, parentObjectId));

                return string.Format(MIGRATION_MESSAGE_SUFFIX, op.MatchedCount, op.TotalSize);
            });
        }
        /// <summary>
        /// Uses the same validation as DoMigrationAsync, minus the destination archive. The queued
        /// operation's result reports its matched count and total size.
        /// </summary>
        public async Task DoMigrationAnalysisAsync(string databaseName, string sourceFaName, string docVersion, string dateFrom, string dateTo,
            string fileMask, Guid parentObjectId, Action<string> completeAction, Action<string> failedAction, Action<string> progressAction)
        {
            if (_dbConfig.GetDatabaseId(databaseName) == Guid.Empty)
            {
                failedAction.Invoke("Database was not found");
                return;
            }

            if (OperationIsActive(databaseName))
            {
                failedAction.Invoke("Database is currently busy with another operation");
                return; 
            }

            var database = _databaseManager.GetDatabase(databaseName);
            var factory = new DatabaseLogicFactory(_dbConfig);
            var dbObjectsLogic = factory.Create(database);
            var fileArchivesInfo = await dbObjectsLogic.GetFileArchivesInfoAsync();
            var sourceFa = fileArchivesInfo.FirstOrDefault(fai => fai.Name.Equals(sourceFaName, StringComparison.InvariantCultureIgnoreCase));

            if (sourceFa == null)
            {
                failedAction.Invoke("Migration failed: Unknown name of the source file archive [" + sourceFaName + "]");
                return;
            }

            var allVersions     = docVersion.Equals("all", StringComparison.CurrentCultureIgnoreCase);
            var onlyActual      = docVersion.Equals("actual", StringComparison.CurrentCultureIgnoreCase);
            var onlyNonactual   = docVersion.Equals("nonactual", StringComparison.CurrentCultureIgnoreCase);

            if (!allVersions && !onlyActual && !onlyNonactual)
            {
                failedAction.Invoke("Migration failed: Unknown value of the document version parameter [" + docVersion + "]");
                return;
            }

            if (!DateTime.TryParse(dateFrom, CultureInfo.CurrentCulture, DateTimeStyles.None, out var from))
            {
                failedAction.Invoke("Migration failed: Unparseable value of the {from date} parameter [" + dateFrom + "]");
                return;
            }

            if (!DateTime.TryParse(dateTo, CultureInfo.CurrentCulture, DateTimeStyles.None, out var to))
            {
                failedAction.Invoke("Migration failed: Unparseable value of the {to date} parameter [" + dateTo + "]");
                return;
            }
            
            Enqueue("DoMigrationAnalysis", completeAction, failedAction, () =>
            {
                var op = (IFileArchiveMigrationOperation)Do(databaseName, progressAction, 
                    (f, file) => f.GetMigrationAnalysisOperation(databaseName, _dbConfig.GetDatabaseConnectionData(databaseName), 
                    sourceFa.Id, from, to, allVersions, onlyActual, fileMask, parentObjectId));

                return string.Format(MIGRATION_ANALYSIS_MESSAGE_SUFFIX, op.MatchedCount, op.TotalSize);
            });
        }

        /// <summary>
        /// Wraps a job so that any exception is logged and turned into failedAction with a generic
        /// message, with details going only to the log. This includes an exception thrown by
        /// completeAction itself.
        /// </summary>
        private void Enqueue(string opName, Action<string> completeAction, Action<string> failedAction, Func<string> action)
        {
            _queue.Add(new LongRunningAction(opName, () =>
            {
                try
                {
                    string result = action.Invoke();
                    completeAction.Invoke(result);
                }
                catch (Exception ex)
                {
                    Logger.Error(opName, ex);
                    failedAction.Invoke(opName + " failed");
                }
            }));
        }

        /// <summary>
        /// Creates a fresh factory and logger for each job and builds the operation via opGetter.
        /// It then starts the operation in the shared pool under the database name and blocks the
        /// worker thread until it finishes. The object built here is returned for callers to read
        /// results from.
        /// </summary>
        private IFileArchiveOperation Do(string databaseName, Action<string> progressAction, Func<FileArchiveOperationsFactory, string, IFileArchiveOperation> opGetter)
        {
            var connData = _dbConfig.GetDatabaseConnectionData(databaseName);
            var fileArchiveConfiguration = _databaseManager.GetFileArchiveConfiguration();
            var logger = new FileArchiveOperationLogger();
            var factory = new FileArchiveOperationsFactory(fileArchiveConfiguration, logger, _serverStorageFactory);
            // The second argument is the connection data string; the lambdas in this class ignore
            // it and fetch connection data themselves.
            var op = opGetter.Invoke(factory, connData.ConnectionData);

            _fileArchiveOperationsPool.StartNew(op, databaseName);

            // Polls once per second.
            WaitForOperation(_fileArchiveOperationsPool, op, databaseName, 1000, progressAction);

            return op;
        }

        /// <summary>
        /// Polls the pool every ms milliseconds until the operation reaches a completing state. If
        /// the pool no longer returns an operation for the database, op becomes null, the loop
        /// condition fails and the wait ends.
        /// </summary>
        private static void WaitForOperation(IFileArchiveOperationsPool pool, IFileArchiveOperation op, string databaseName, int ms, Action<string> progressAction)
        {
            var lastProgressMsg = String.Empty;
            while ((op != null) && !IsCompleteingState(op.State))
            {
                Thread.Sleep(ms);

                // The pool's current instance is read again each round so that State and the
                // counts are fresh.
                op = pool.Open(databaseName);
                if (op == null)
                    continue;

                var currentState = PRECALC_MESSAGE;
                if (op.TotalCount != 0)
                {
                    // Truncated percentage: 37 checked out of 120 gives 3700 / 120 = 30, shown as
                    // 30%.
                    currentState = ((int)(op.CheckedCount * 100 / op.TotalCount)).ToString() + "%";
                }

                // Reported only when the text changes, so a slow step does not repeat the same
                // progress every second.
                if (currentState != lastProgressMsg)
                {
                    lastProgressMsg = currentState;
                    progressAction.Invoke("Progress = " + lastProgressMsg);
                }
            }
        }

        /// <summary>
        /// Both plain and error completion end the wait; any other state keeps polling.
        /// </summary>
        private static bool IsCompleteingState(FileArchiveCheckOperationState state)
        {
            return (state == FileArchiveCheckOperationState.Completed) ||
                   (state == FileArchiveCheckOperationState.CompletedWithError);
        }

        /// <summary>
        /// True only when the pool holds an operation for this database in the Running state. A
        /// missing or finished operation does not block a new request.
        /// </summary>
        private bool OperationIsActive(String databaseName)
        {
            return _fileArchiveOperationsPool.Open(databaseName) is { State: FileArchiveCheckOperationState.Running };
        }
    }

    /// <summary>
    /// Pairs a queued job with its name, which is what IsActionInProcess matches against.
    /// </summary>
    class LongRunningAction
    {
        private readonly string _name;
        private readonly Action _action;

        public LongRunningAction(string name, Action action)
        {
            _name = name;
            _action = action;
        }

        public string Name => _name;

        public Action Action => _action;
    }
}
