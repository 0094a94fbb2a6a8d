/*
 * Adapts the platform's transition manager to the plugin SDK interface. Each call converts the SDK
 * attribute, transition and person to data objects. It rebuilds the attribute map, wrapping every
 * value with DValue.GetDValue under the same key, and forwards to the wrapped manager. Returned
 * transitions are converted back into SDK objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class PluginTransitionManager : SDK.ITransitionManager
    {
        private readonly Common.ITransitionManager _manager;

        public PluginTransitionManager(Common.ITransitionManager manager)
        {
            _manager = manager;
        }

        #region Implementation of ITransitionManager

        public IEnumerable<SDK.ITransition> GetAvailableTransitions(SDK.IAttribute attribute, IDictionary<string, object> attributes, SDK.IPerson person)
        {
            // The result is a lazy Select, so each transition is converted only as the caller
            // enumerates it. ToDictionary throws if attributes is null.
            return _manager.GetAvailableTransitions(DataObjects.Convert(attribute), attributes.ToDictionary(x => x.Key, y => DValue.GetDValue(y.Value)), DataObjects.Convert(person)).Select(x => DataObjects.Convert(x));
        }

        public IEnumerable<SDK.ITransition> GetAvailableTransitionsForState(SDK.IAttribute attribute, Guid state, IDictionary<string, object> attributes, SDK.IPerson person)
        {
            return _manager.GetAvailableTransitionsForState(DataObjects.Convert(attribute), state, attributes.ToDictionary(x => x.Key, y => DValue.GetDValue(y.Value)), DataObjects.Convert(person)).Select(x => DataObjects.Convert(x));
        }

        public Guid GetStartingState(SDK.IAttribute attribute)
        {
            return _manager.GetStartingState(DataObjects.Convert(attribute));
        }

        public bool IsTransitionAvailable(SDK.ITransition transition, IDictionary<string, object> attributes, SDK.IPerson person)
        {
            return _manager.IsTransitionAvailable(DataObjects.Convert(transition), attributes.ToDictionary(x => x.Key, y => DValue.GetDValue(y.Value)), DataObjects.Convert(person));
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Nothing to release: the wrapped manager is passed in and is not disposed here.
        /// </summary>
        public void Dispose() { }

        #endregion
    }
}
