/*
 * Serial executor for render actions. Enqueue wraps an action and its cancellation token in an
 * unstarted Task. A single worker thread starts each task in arrival order and waits for it up to
 * _abortTime milliseconds. The preview loader uses the shared instance from GetInstance.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Client.FullscreenView.PreviewLoader
{
    public class RenderBackgroundQueue : IDisposable
    {
        private readonly int _abortTime;
        private readonly BlockingCollection<Task> _tasks = new BlockingCollection<Task>();

        private static RenderBackgroundQueue Instance;
        public static RenderBackgroundQueue GetInstance => Instance ?? (Instance = new RenderBackgroundQueue());
        public RenderBackgroundQueue(int abortTime = 5000)
        {
            _abortTime = abortTime;
            new Thread(Processing) { IsBackground = true }.Start();
        }

        public void Enqueue(Action action, CancellationToken token)
        {
            // An already canceled token is dropped here rather than producing a task that the
            // worker would only skip later.
            if (token.IsCancellationRequested)
                return;
            
            var task = new Task(action, token);
            _tasks.Add(task, token);
        }

        public void Dispose()
        {
            _tasks.CompleteAdding();
        }

        private void Processing()
        {
            foreach (var task in _tasks.GetConsumingEnumerable())
            {
                try
                {
                    if (task.IsCanceled)
                        continue;

                    task.Start();
                    // After _abortTime ms (5000 by default) Wait returns false and the loop moves
                    // on. The task is not stopped, so it can overlap the next one.
                    task.Wait(_abortTime);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
