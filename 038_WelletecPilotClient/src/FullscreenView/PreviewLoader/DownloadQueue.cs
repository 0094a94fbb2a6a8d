/*
 * Runs preview download tasks one at a time on a dedicated background thread. Enqueue adds an
 * unstarted task to a blocking collection, and the worker starts each task and waits for it in
 * arrival order. Dispose stops further additions, so the worker loop ends once the remaining items
 * are drained.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System;
using System.Linq;

namespace Welletec.Pilot.Client.FullscreenView.PreviewLoader
{
    internal class DownloadQueue : IDisposable
    {
        private readonly BlockingCollection<RenderTask<Stream>> _tasks = new BlockingCollection<RenderTask<Stream>>();
        
        public DownloadQueue()
        {
            // Marked as a background thread so that a live queue does not keep the process running
            // at shutdown.
            new Thread(Processing) { IsBackground = true}.Start();
        }

        public void Enqueue(RenderTask<Stream> task)
        {
            if(_tasks.Contains(task))
                return;

            _tasks.Add(task);
        }

        private void Processing()
        {
            foreach (var task in _tasks.GetConsumingEnumerable())
            {
                try
                {
                    // A task canceled before it started cannot be started, so it is skipped.
                    // Exceptions from Start or Wait are swallowed so that one failure does not end
                    // the loop.
                    if (task.Task.IsCanceled)
                        continue;

                    task.Task.Start();
                    task.Task.Wait();
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            _tasks.CompleteAdding();
        }
    }
}
