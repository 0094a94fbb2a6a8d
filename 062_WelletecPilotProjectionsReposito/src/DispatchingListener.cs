/*
 * Wraps a generic listener so that each Notify batch goes to the dispatcher's BeginInvoke instead
 * of directly to the inner listener; the batch is captured unenumerated.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    internal class DispatchingListener<T> : IListener<T>
    {
        private readonly IListener<T> _listener;
        private readonly IContextThreadDispatcher _dispatcher;

        public DispatchingListener(IListener<T> listener, IContextThreadDispatcher dispatcher)
        {
            _listener = listener;
            _dispatcher = dispatcher;
        }

        public void Notify(IEnumerable<T> e)
        {
            _dispatcher.BeginInvoke(() =>
                _listener.Notify(e)
            );
        }
    }
}
