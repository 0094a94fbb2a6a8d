/*
 * Finds a message by id for a listener with a loaded callback, reports whether loading is in
 * progress, and can stop or reset.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Chats.Chat
{
    public interface IBatchMessageLoader
    {
        bool IsLoading { get; }
        void FindMessage(IResultListener<INMessage> listener, Guid toLoad, Action msgLoaded);
        void Stop();
        void Reset();
    }
}
