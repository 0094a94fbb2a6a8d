/*
 * Base disposable that raises a Disposed event, so owners can learn when an instance is disposed.
 */
using System;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public abstract class NotifyingDisposable : INotifyingDisposable
    {
        public virtual void Dispose()
        {
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Disposed;
    }
}
