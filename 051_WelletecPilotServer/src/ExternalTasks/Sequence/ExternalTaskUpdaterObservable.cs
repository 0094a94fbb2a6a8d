/*
 * Holds a set of task-update observers and awaits each one in turn when an external task changes;
 * Dispose empties the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.ExternalTasks.Sequence
{
    public class ExternalTaskUpdaterObservable : IExternalTaskUpdaterObservable, IDisposable
    {
        /// <summary>
        /// A HashSet, so subscribing an observer that is already present adds nothing.
        /// </summary>
        private readonly HashSet<IExternalTaskUpdateObserver> _observers = new HashSet<IExternalTaskUpdateObserver>();

        public void SubscribeObserver(IExternalTaskUpdateObserver observer)
        {
            _observers.Add(observer);
        }

        public async Task NotifyObserversAsync(INExternalTask externalTask)
        {
            // Iterating a snapshot lets an observer subscribe during notification. Because
            // observers are awaited one by one, an exception from one stops the rest.
            foreach (IExternalTaskUpdateObserver observer in _observers.ToList())
            {
                await observer.TaskUpdatedAsync(externalTask);
            }
        }

        public void Dispose()
        {
            _observers.Clear();
        }
    }
}
