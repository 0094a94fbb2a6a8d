/*
 * Runs actions repeatedly on System.Threading.Timer instances. Schedule wraps each action in a
 * nested Task and starts its timer at once, and Stop disposes every timer and forgets them. The
 * static InstantRun flag is shared by all schedulers, is read as each task starts, and shortens
 * only the first wait.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Welletec.Pilot.Client.Tools
{
    class ClearCacheTaskSheduler
    {
        public static bool InstantRun;

        public void Schedule(Action action, TimeSpan interval)
        {
            var task = new Task(action, interval);
            _tasks.Add(task);
            task.Start();
        }

        public void Stop()
        {
            _tasks.ForEach(t => t.Stop());
            _tasks.Clear();
        }

        private List<Task> _tasks = new List<Task>();

        class Task
        {
            public Task(Action toInvoke, TimeSpan interval)
            {
                if (toInvoke == null)
                {
                    throw new ArgumentException("toInvoke");
                }
                _toInvoke = toInvoke;
                _interval = interval;
            }

            public void Start()
            {
                // With InstantRun set, an action scheduled every 30 minutes first runs after 5
                // seconds and then every 30 minutes; otherwise the first run waits a full
                // interval.
                var dueTime = InstantRun ? TimeSpan.FromSeconds(5) : _interval;
                _timer = new Timer(Callback, null, dueTime, _interval);
            }

            private void Callback(object state)
            {
                _toInvoke();
            }

            public void Stop()
            {
                var t = _timer;
                _timer = null;
                t?.Dispose();
            }

            private Timer _timer;
            private Action _toInvoke;
            private TimeSpan _interval;
        }
    }
}
