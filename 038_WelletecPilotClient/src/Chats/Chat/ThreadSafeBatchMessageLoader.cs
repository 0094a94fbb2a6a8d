/*
 * Makes a batch message loader usable from several threads. Each overridden member runs inside a
 * lock on one private object, so calls through IsLoading, FindMessage, Reset, Stop and Notify
 * never overlap on the same instance. Members not overridden here take no lock.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Chats.Chat
{
    public class ThreadSafeBatchMessageLoader : BatchMessageLoader
    {
        private object _lock;

        public ThreadSafeBatchMessageLoader(IProjectionsRepository repository, IContextThreadDispatcher dispatcher,
            Guid chatId, DateTime fromMessageDate, int batch) : base(repository, dispatcher, chatId, fromMessageDate, batch)
        {
            // Monitor locks are re-entrant, so a base method that calls back into another locked
            // member on the same thread does not block itself.
            _lock = new object();
        }

        public override bool IsLoading
        {
            get
            {
                lock (_lock)
                {
                    return base.IsLoading;
                }
            }
        }

        public override void FindMessage(IResultListener<INMessage> listener, Guid toLoad, Action msgLoaded)
        {
            lock (_lock)
            {
                base.FindMessage(listener, toLoad, msgLoaded);
            }
        }

        public override void Reset()
        {
            lock (_lock)
            {
                base.Reset();
            }
        }

        public override void Stop()
        {
            lock (_lock)
            {
                base.Stop();
            }
        }

        public override void Notify(IEnumerable<INMessage> messages, LoadResultKind resultKind)
        {
            lock (_lock)
            {
                base.Notify(messages, resultKind);
            }
        }
    }
}
