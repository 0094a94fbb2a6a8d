/*
 * Internal disposable builder that exposes a messages provider and its remote messages listener,
 * with Start.
 */
using System;

namespace Welletec.Pilot.LocalStorage.Messages
{
    interface IMessagesProviderBuilder : IDisposable
    {
        IMessagesProvider Provider { get; }
        IRemoteMessagesListener Listener { get; }
        void Start();
    }
}
