/*
 * Fans out publish, subscribe and unsubscribe calls to every non-null event aggregator in the list
 * given at construction, in the order that list yields them.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class PluginEventAggregator : IPluginEventAggregator
    {
        private readonly IEnumerable<IEventAggregator> _eventAggregators;

        public PluginEventAggregator(IEnumerable<IEventAggregator> eventAggregators)
        {
            // Where is deferred, so the null filter runs again on every call and later changes to
            // the source collection are seen; a null source throws ArgumentNullException here.
            _eventAggregators = eventAggregators.Where(eventAggregator => eventAggregator != null);
        }

        public void Publish(object message)
        {
            if (_eventAggregators == null)
            {
                return;
            }
            foreach (IEventAggregator eventAggregator in _eventAggregators)
            {
                if (eventAggregator != null)
                {
                    eventAggregator.Publish(message);
                }
            }
        }

        public void Subscribe(object subscriber)
        {
            if (_eventAggregators == null)
            {
                return;
            }

            foreach (IEventAggregator eventAggregator in _eventAggregators)
            {
                // Each aggregator receives the same subscriber; an exception from one stops the
                // loop, so the aggregators after it never receive the call.
                eventAggregator.Subscribe(subscriber);
            }
        }

        public void Unsubscribe(object subscriber)
        {
            if (_eventAggregators == null)
            {
                return;
            }

            foreach (IEventAggregator eventAggregator in _eventAggregators)
            {
                eventAggregator.Unsubscribe(subscriber);
            }
        }
    }
}
