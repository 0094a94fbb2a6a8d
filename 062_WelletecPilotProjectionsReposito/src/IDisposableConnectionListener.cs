using System;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// A connection listener handed to one owner (bound to that owner's dispatcher); the owner
    /// disposes it to stop receiving the connection events.
    /// </summary>
    public interface IDisposableConnectionListener : IConnectionListenerInvoker, IDisposable
    {
    }
}
