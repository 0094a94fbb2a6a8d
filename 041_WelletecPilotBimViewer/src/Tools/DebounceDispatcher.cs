using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimViewer.Tools
{
    /// <summary>
    /// Merges bursts of signals into one run of the action: each signal restarts the debounce
    /// delay, and the action runs once no signal came for that long. A signal that comes while the
    /// action runs gives one more run after it. A run that has not finished within the timeout is
    /// started once more, as a signal would.
    /// </summary>
    public class DebounceDispatcher
    {
        private readonly TimeSpan _debounce;
        private readonly TimeSpan _timeout;
        private readonly Func<Task> _action;
        private readonly object _lock = new object();
        private CancellationTokenSource _pending;
        private bool _running;
        private bool _signalledWhileRunning;

        public DebounceDispatcher(TimeSpan debounce, TimeSpan timeout, Func<Task> action)
        {
            _debounce = debounce;
            _timeout = timeout;
            _action = action;
        }

        public void ExecuteWithRetryOnTimeout()
        {
            CancellationTokenSource pending;
            lock (_lock)
            {
                _pending?.Cancel();
                _pending = pending = new CancellationTokenSource();
            }

            RunAfterDelayAsync(pending.Token);
        }

        private async void RunAfterDelayAsync(CancellationToken token)
        {
            try
            {
                await Task.Delay(_debounce, token);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            lock (_lock)
            {
                if (token.IsCancellationRequested)
                    return;
                if (_running)
                {
                    _signalledWhileRunning = true;
                    return;
                }

                _running = true;
                _signalledWhileRunning = false;
            }

            var run = _action();
            var finished = await Task.WhenAny(run, Task.Delay(_timeout)) == run;
            if (!finished)
                await Task.WhenAny(_action(), Task.Delay(_timeout));

            bool again;
            lock (_lock)
            {
                _running = false;
                again = _signalledWhileRunning;
            }

            if (again)
                ExecuteWithRetryOnTimeout();
        }
    }
}
