/*
 * Declares a disposable object that raises an event once it is disposed.
 */
using System;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    internal interface INotifyingDisposable : IDisposable
    {
        event EventHandler Disposed;
    }
}
