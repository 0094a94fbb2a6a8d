/*
 * Turns a one-shot chat load callback into a task: Notify completes Task with the first chat
 * delivered, and Dispatcher returns the thread dispatcher given at construction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository.Data
{
    class ChatListener : IResultListener<INChatInfo>, IDispatchingListener
    {
        private IContextThreadDispatcher _dispatcher;
        private readonly TaskCompletionSource<INChatInfo> _tcs = new TaskCompletionSource<INChatInfo>();

        public ChatListener(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public IContextThreadDispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        public Task<INChatInfo> Task
        {
            get { return _tcs.Task; }
        }

        public void Notify(IEnumerable<INChatInfo> chats, LoadResultKind resultKind)
        {
            // An empty result completes the task with null through FirstOrDefault; any further
            // chats in the sequence are dropped.
            _tcs.SetResult(chats.FirstOrDefault());
        }
    }
}
