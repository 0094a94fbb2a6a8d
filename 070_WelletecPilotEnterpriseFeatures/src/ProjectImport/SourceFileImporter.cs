/*
 * Runs one import pass on a background task and blocks the caller until it ends. It asks
 * ProjectImporter to load the objects the export tree refers to and waits for that callback. It
 * then hands the tree and the loaded objects to the worker, wiring the worker's events to progress
 * and to cancellation. On failure the error goes to the exception listener or to ProjectImporter,
 * and the given report is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using LocalizationResources = Welletec.Pilot.Client.LocalizationResources;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    internal class SourceFileImporter
    {
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly ProjectImporter _projectImporter;
        private readonly IExceptionListener _exceptionListener;
        private readonly ISourceFilesImportWorker _sourceFilesImportWorker;
        private Exception _occuredException;
        private bool _importStarted;

        public SourceFileImporter(CancellationTokenSource cancellationTokenSource, ProjectImporter projectImporter, IExceptionListener exceptionListener, ISourceFilesImportWorker sourceFilesImportWorker)
        {
            _cancellationTokenSource = cancellationTokenSource;
            _projectImporter = projectImporter;
            _exceptionListener = exceptionListener;
            _sourceFilesImportWorker = sourceFilesImportWorker;
        }

        internal ImportReport ImportStart(ExportObject exportObject, ImportReport importReport)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The load result arrives through a callback. The event lets this thread wait
                    // for it, and the flag tells a finished load from a timed-out wait.
                    var resetEvent = new AutoResetEvent(false);
                    List<IObject> loadedObjects = null;
                    _projectImporter.LoadObjects(exportObject, objects =>
                    {
                        _importStarted = true;
                        loadedObjects = objects.ToList();
                        resetEvent.Set();
                    });

                    //ожидание в 5 минут
                    resetEvent.WaitOne(new TimeSpan(0, 0, 5, 0));

                    // WaitOne returns after five minutes even if the callback never ran. The flag
                    // is then still false, and this timeout error reaches the general catch below.
                    if (!_importStarted)
                        throw new ImportException(LocalizationResources.TimeoutGettingObjects);

                    _sourceFilesImportWorker.OnNextElementStarted += (sender, args) =>
                    {
                        _projectImporter.IncrementProgress();
                    };
                    // When the worker raises this event, the error is stored and the token
                    // cancelled. The worker's next cancellation check then throws
                    // OperationCanceledException, which the first catch turns into a report of the
                    // stored error.
                    _sourceFilesImportWorker.OnExceptionOccured += (sender, args) =>
                    {
                        _occuredException = args.Exception;
                        _cancellationTokenSource.Cancel();
                    };
                    return _sourceFilesImportWorker.Run(exportObject, exportObject.ParentId,
                        _cancellationTokenSource, importReport, new LoadedObjectsManager(loadedObjects));
                }
                catch (OperationCanceledException)
                {
                    // A cancellation with no stored error returns the report without reporting
                    // anything.
                    if (_occuredException != null)
                        _exceptionListener.HandleError(_occuredException);
                    return importReport;
                }
                catch (Exception ex)
                {
                    _projectImporter.HandleImportException(ex);
                    return importReport;
                }
            }, _cancellationTokenSource.Token).ContinueWith(x =>
            {
                // The blocking Wait makes ImportStart synchronous. The continuation copies the
                // task's report into the local that is returned.
                importReport = x.Result;
            }).Wait();
            return importReport;
        }
    }
}
