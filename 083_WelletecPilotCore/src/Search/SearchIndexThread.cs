/*
 * Lets callers add index actions to the inherited queue and read how many are waiting.
 */
using System;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Core.Search
{
    public class SearchIndexThread : ThreadQueue
    {
        public SearchIndexThread(IExceptionListener exceptionListener) : base(exceptionListener)
        {
        }

        public void EnqueueIndexAction(Action action)
        {
            Enqueue(action);
        }

        public int Count
        {
            get
            {
                // Reads the count while holding the queue object's lock.
                lock (_queue)
                {
                    return _queue.Count;
                }
            }
        }
    }
}
