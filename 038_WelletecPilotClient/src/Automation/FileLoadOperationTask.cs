/*
 * Wraps an event-based file load in a task that completes with the completion event's arguments or
 * faults with its error.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Client.Automation
{
    internal class FileLoadOperationTask
    {
        private readonly IFileLoadOperationFactory _fileLoadOperationFactory;
        private readonly IExceptionListener _exceptionListener;

        public FileLoadOperationTask(IFileLoadOperationFactory fileLoadOperationFactoryFactory, IExceptionListener exceptionListener)
        {
            _fileLoadOperationFactory = fileLoadOperationFactoryFactory;
            _exceptionListener = exceptionListener;
        }

        public Task<FileLoadOperationCompletedEventArgs> LoadAsync(INFile file, IProgress<FileOperationProgressEventArgs> progress)
        {
            var ts = new TaskCompletionSource<FileLoadOperationCompletedEventArgs>();
            var operation = _fileLoadOperationFactory.Create(file);
            EventHandler<FileOperationProgressEventArgs> onProgress = (sender, args) => progress.Report(args);
            EventHandler<FileLoadOperationCompletedEventArgs> onCompleted = null;
            // Both handlers are detached before the task is settled, so the operation keeps no
            // reference to them afterwards. A failed load faults the task and also reports the
            // error to the exception listener.
            onCompleted = (sender, args) =>
            {
                operation.Completed -= onCompleted;
                operation.Progress -= onProgress;
                if (operation.IsCompletedSuccessfully())
                {
                    ts.TrySetResult(args);
                    return;
                }
                ts.SetException(args.Error);
                _exceptionListener.HandleError(args.Error);
            };
            operation.Completed += onCompleted;
            operation.Progress += onProgress;
            // Handlers are attached before Start, so a completion raised during Start is not
            // missed.
            operation.Start();
            return ts.Task;
        }
    }
}
