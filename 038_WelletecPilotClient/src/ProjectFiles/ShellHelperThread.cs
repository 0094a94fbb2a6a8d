/*
 * Wraps an IShellHelper so that each notification is queued and run in order on a single
 * background worker thread, and callers return without waiting. Dispose closes the queue, which
 * lets the worker finish the queued items and exit, and it disposes the wrapped helper.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Welletec.Pilot.Client.ProjectFiles
{
    public class ShellHelperThread : IShellHelper, IDisposable
    {
        private readonly IShellHelper _shellHelper;
        private readonly BlockingCollection<Action> _actions = new BlockingCollection<Action>();

        public ShellHelperThread(IShellHelper shellHelper)
        {
            _shellHelper = shellHelper;
            // A background thread does not keep the process alive at exit.
            var thread = new Thread(Processing) { IsBackground = true };
            thread.Start();
        }

        private void Processing()
        {
            foreach (var action in _actions.GetConsumingEnumerable())
            {
                action();
            }
        }

        public void Dispose()
        {
            // After this, Add on the collection throws InvalidOperationException, so notifications
            // must stop before disposal.
            _actions.CompleteAdding();
            _shellHelper.Dispose();
        }

        public void FileAdded(string path)
        {
            // The path is captured by the closure and used later on the worker thread.
            _actions.Add(() => _shellHelper.FileAdded(path));
        }

        public void FileRemoved(string path)
        {
            _actions.Add(() => _shellHelper.FileRemoved(path));
        }

        public void DirectoryAdded(string path)
        {
            _actions.Add(() => _shellHelper.DirectoryAdded(path));
        }

        public void DirectoryRemoved(string path)
        {
            _actions.Add(() => _shellHelper.DirectoryRemoved(path));
        }

        public void ItemChanged(string path)
        {
            _actions.Add(() => _shellHelper.ItemChanged(path));
        }
    }
}
