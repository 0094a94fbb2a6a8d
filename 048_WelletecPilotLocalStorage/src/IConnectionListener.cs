/*
 * The read side of connection state: an online flag and an event for state changes, added to the
 * inherited session-change event.
 */
using System;
using Welletec.Pilot.Common.Connection;

namespace Welletec.Pilot.LocalStorage
{
    public interface IConnectionListener : IConnectionSessionListener
    {
        bool IsOnline { get; }
        event EventHandler<ConnectionStateEventArgs> ConnectionStateChanged;
    }
}
