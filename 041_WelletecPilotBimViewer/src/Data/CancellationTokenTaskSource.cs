/*
 * Wraps a CancellationTokenSource as a Task that becomes Canceled when the token is cancelled.
 * This lets cancellation be awaited or combined with other tasks. The token's registration is held
 * until Dispose, which releases the registration and also disposes the wrapped source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimViewer.Data
{
    public class CancellationTokenTaskSource : IDisposable
    {
        private IDisposable _ref;
        private readonly CancellationTokenSource _cts;

        public CancellationTokenTaskSource(CancellationTokenSource cancellationToken)
        {
            _cts = cancellationToken;
            if (cancellationToken.IsCancellationRequested)
            {
                CancelTask = Task.FromCanceled(cancellationToken.Token);
            }
            InitTask();
        }

        private CancellationTokenTaskSource()
        {
            _cts = new CancellationTokenSource();
            InitTask();
        }

        private void InitTask()
        {
            var tcs = new TaskCompletionSource<Task>();
            // The callback does not capture the synchronization context. TrySetCanceled makes
            // repeated signals harmless, and registering on an already-cancelled token runs the
            // callback at once.
            _ref = _cts.Token.Register(() => tcs.TrySetCanceled(_cts.Token), false);
            CancelTask = tcs.Task;
        }

        public void Cancel()
        {
            _cts?.Cancel();
        }

        /// <summary>
        /// Every read builds a new instance that owns a fresh CancellationTokenSource, so the
        /// caller should dispose it.
        /// </summary>
        public static CancellationTokenTaskSource CancellationTaskToken => new CancellationTokenTaskSource();
        public Task CancelTask { get; private set; }

        /// <summary>
        /// A null source counts as cancelled.
        /// </summary>
        public bool IsCancellationRequested => _cts?.IsCancellationRequested ?? true;

        public CancellationToken Token => _cts?.Token ?? CancellationToken.None;

        public void Dispose()
        {
            // The registration is released first, before the source that issued it is disposed.
            _ref?.Dispose();
            _cts?.Dispose();
        }
    }
}
