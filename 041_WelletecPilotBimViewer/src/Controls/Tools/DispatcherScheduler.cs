using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Threading;
using System.Windows.Threading;

namespace Welletec.Pilot.BimViewer.Controls.Tools
{
    /// <summary>
    /// Rx scheduler that runs its work through an IContextThreadDispatcher at the given priority,
    /// so observers of the repository's objects are called on the dispatcher's thread.
    /// </summary>
    public class DispatcherScheduler : LocalScheduler
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly DispatcherPriority _priority;

        public DispatcherScheduler(IContextThreadDispatcher dispatcher, DispatcherPriority priority)
        {
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            _priority = priority;
        }

        public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var work = new SingleAssignmentDisposable();
            var cancel = new CompositeDisposable(work);

            void Run()
            {
                if (!work.IsDisposed)
                    work.Disposable = action(this, state);
            }

            var due = Scheduler.Normalize(dueTime);
            if (due == TimeSpan.Zero)
            {
                _dispatcher.BeginInvoke(Run, _priority);
                return cancel;
            }

            // A delayed item waits on a timer, then goes to the dispatcher like any other.
            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer?.Dispose();
                _dispatcher.BeginInvoke(Run, _priority);
            }, null, due, Timeout.InfiniteTimeSpan);
            cancel.Add(Disposable.Create(() => timer.Dispose()));
            return cancel;
        }
    }
}
