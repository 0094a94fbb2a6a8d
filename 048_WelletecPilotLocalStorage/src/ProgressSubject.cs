/*
 * Base class for long-running operations that report progress. Subclasses implement Start, update
 * the counters and in-progress flag, and call the Notify methods. Listeners are held through weak
 * references, so subscribing does not keep a listener alive. Dead references are skipped when
 * notifying but stay in the collection until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.LocalStorage
{
    public abstract class ProgressSubject : IProgressSubject, IDisposable
    {
        private readonly SynchronizedCollection<WeakReference<IProgressListener>> _listeners = new SynchronizedCollection<WeakReference<IProgressListener>>();
        protected volatile int _processed;
        protected volatile int _total;
        protected volatile bool _inProgress;
        protected volatile bool _isDisposed;

        public abstract void Start();

        public bool InProgress => _inProgress;
        
        public void Subscribe(IProgressListener progressListener)
        {
            if (_isDisposed) return;

            _listeners.Add(new WeakReference<IProgressListener>(progressListener));
            // A listener that subscribes mid-run gets the current processed and total counts at
            // once.
            if (_inProgress)
                progressListener.IncrementProgress(_processed, _total);
        }

        public void Unsubscribe(IProgressListener progressListener)
        {
            // Matches by Equals against listeners that are still alive; an unknown or collected
            // listener is ignored.
            var weak = _listeners.FirstOrDefault(wr => wr.TryGetTarget(out IProgressListener listener) && listener.Equals(progressListener));
            if (weak != null)
                _listeners.Remove(weak);
        }

        public virtual void Stop()
        {
            _inProgress = false;
        }

        protected void NotifyProgress()
        {
            // Iterating a ToList snapshot lets listeners subscribe or unsubscribe during a
            // callback without breaking enumeration.
            foreach (var wr in _listeners.ToList())
            {
                if (wr.TryGetTarget(out IProgressListener listener))
                    listener.IncrementProgress(_processed, _total);
            }
        }

        protected void NotifyFinish()
        {
            foreach (var wr in _listeners.ToList())
            {
                if (wr.TryGetTarget(out IProgressListener listener))
                    listener.Finish();
            }
        }

        protected void NotifyCanceled()
        {
            foreach (var wr in _listeners.ToList())
            {
                if (wr.TryGetTarget(out IProgressListener listener))
                    listener.Cancel();
            }
        }

        public void Dispose()
        {
            // Set before Stop, so any Subscribe call from then on is refused.
            _isDisposed = true;
            Stop();
            _listeners.Clear();
        }
    }
}
