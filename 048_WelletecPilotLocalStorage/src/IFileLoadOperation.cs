/*
 * Disposable file load with Start, Processing and Cancel steps, a State property, a success check,
 * and Completed and Progress events with their own argument types.
 */
using System;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.LocalStorage
{
    public interface IFileLoadOperation : IDisposable
    {
        event EventHandler<FileLoadOperationCompletedEventArgs> Completed;
        event EventHandler<FileOperationProgressEventArgs> Progress;
        FileLoadOperationState State { get; }
        bool IsCompletedSuccessfully();
        void Start();
        void Processing();
        void Cancel();
    }
}
