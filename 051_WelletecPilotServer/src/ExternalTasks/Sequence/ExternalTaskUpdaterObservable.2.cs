/*
 * Fan-out point for task-update notifications. Observers register in a set, and each update is
 * awaited by every observer in turn.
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
        private readonly HashSet<IExternalTaskUpdateObserver> _observers = new HashSet<IExternalTaskUpdateObserver>();

        public void SubscribeObserver(IExternalTaskUpdateObserver observer)
        {
            // The HashSet ignores a repeat registration of the same observer instance.
            _observers.Add(observer);
        }

        public async Task NotifyObserversAsync(INExternalTask externalTask)
        {
            // Iterating a ToList snapshot lets an observer subscribe during notification without
            // breaking the loop. An exception from one observer stops the rest.
            foreach (var observer in _observers.ToList())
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
