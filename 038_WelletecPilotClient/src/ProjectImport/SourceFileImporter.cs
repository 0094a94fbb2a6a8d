/*
 * Runs a project import on a background task. The task loads the objects the export tree refers to
 * and waits up to five minutes for that load. It then hands the loaded objects to the import
 * worker, wires progress and error events, and runs the worker. A worker error is stored and the
 * shared token is cancelled, so the import stops at the worker's next cancellation check. The
 * resulting OperationCanceledException is then reported as the stored error. A cancellation with
 * no stored error is swallowed silently.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Dialogs;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.ProjectImport
{
    class SourceFileImporter
    {
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly ProjectImporter _projectImporter;
        private bool _importStarted;
        private readonly IExceptionListener _exceptionListener;
        private readonly ISourceFilesImportWorker _sourceFilesImportWorker;
        private Exception _occuredException;

        public SourceFileImporter(CancellationTokenSource cancellationTokenSource, ProjectImporter projectImporter, IExceptionListener exceptionListener, ISourceFilesImportWorker sourceFilesImportWorker)
        {
            _cancellationTokenSource = cancellationTokenSource;
            _projectImporter = projectImporter;
            _exceptionListener = exceptionListener;
            _sourceFilesImportWorker = sourceFilesImportWorker;
        }

        internal void ImportStart(SaveProjectDialog.ExportObject exportObject)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Turns the callback-based LoadObjects into a blocking wait on this background
                    // thread.
                    var autoResetEvent = new AutoResetEvent(false);

                    _projectImporter.LoadObjects(exportObject, objects =>
                    {
                        var o = objects.FirstOrDefault(item => item.Id.Equals(exportObject.Id));
                        // The flag is set only inside the callback, so the check below can tell a
                        // completed load from a timeout.
                        _importStarted = true;
                        _sourceFilesImportWorker.SetLoadedObjects(objects.ToList());
                        autoResetEvent.Set();
                    });
                    // WaitOne returns false after five minutes without throwing, so a timeout is
                    // detected through _importStarted instead.
                    autoResetEvent.WaitOne(new TimeSpan(0, 5, 0));
                    if (!_importStarted)
                        throw new ImportException(LocalizationResources.TimeoutGettingObjects);

                    // Each element the worker starts advances the importer's progress by one.
                    _sourceFilesImportWorker.OnNextElementStarted += (sender, args) => _projectImporter.IncrementProgress();
                    _sourceFilesImportWorker.OnExceptionOccured += (sender, args) => {
                        _occuredException = args.Exception;
                        _cancellationTokenSource.Cancel();
                    };
                    _sourceFilesImportWorker.Run(exportObject, exportObject.ParentId, _cancellationTokenSource);
                }
                catch (OperationCanceledException)
                {
                    if (_occuredException != null)
                    {
                        _exceptionListener.HandleError(_occuredException);
                    }
                }
                catch (Exception e)
                {
                    // Any other failure, including the timeout ImportException, goes to the
                    // exception listener.
                    _exceptionListener.HandleError(e);
                }
            }, _cancellationTokenSource.Token);
        }
    }
}
