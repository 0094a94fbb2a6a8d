/*
 * Fetches the required MEF export of the event aggregator and returns it unchanged from GetImport.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.SDK;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class EventAggregatorImporter : IPartDefinitionImporter<IEventAggregator>
    {
        /// <summary>
        /// There is no AllowDefault here, so MEF composition fails if no aggregator, or more than
        /// one, is exported.
        /// </summary>
        [Import(typeof(IEventAggregator))]
        private IEventAggregator _eventAggregator;

        public IEventAggregator GetImport()
        {
            return _eventAggregator;
        }

        public void OnImportsSatisfied()
        {
        }
    }
}
