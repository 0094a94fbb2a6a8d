/*
 * Turns a single result notification into a task holding the results as a list; only the first
 * Notify counts, because TrySetResult ignores later calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository.Data
{
    class OneTimeListener<T> : IResultListener<T>, IDispatchingListener
    {
        private readonly TaskCompletionSource<List<T>> _tcs = new TaskCompletionSource<List<T>>();
        
        public OneTimeListener()
        {
        }

        public Task<List<T>> Task
        {
            get { return _tcs.Task; }
        }

        /// <summary>
        /// No dispatcher is supplied; this property always returns null.
        /// </summary>
        public IContextThreadDispatcher Dispatcher { get { return null; }}

        public void Notify(IEnumerable<T> result, LoadResultKind resultKind)
        {
            _tcs.TrySetResult(result.ToList());
        }
    }
}
